namespace Shearing
{
    /// <summary>
    /// MY_PASTURE takes the implicit value 1, so inserting members before it renumbers it.
    /// </summary>
    public enum PageState
    {
        /// <summary>
        /// 自分の位置
        /// </summary>
        MY_POSITION = 0,

        /// <summary>
        /// 牧場の位置
        /// </summary>
        MY_PASTURE
    }
}
