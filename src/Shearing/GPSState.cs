namespace Shearing
{
    /// <summary>
    /// GPSの精度状態
    /// </summary>
    public enum GPSState
    {
        /// <summary>
        /// 完了
        /// </summary>
        READY = 0,

        /// <summary>
        /// 低精度
        /// </summary>
        NOT_READY,

        /// <summary>
        /// 取得中
        /// </summary>
        LOADING,

        /// <summary>
        /// 失敗
        /// </summary>
        FAILED
    }
}
