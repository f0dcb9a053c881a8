namespace Shearing
{
    /// <summary>
    /// 壁の破損割合を表す
    /// </summary>
    public enum WallState
    {
        /// <summary>
        /// Same values as DamageState. This starts at 1, so default is unnamed.
        /// </summary>
        intact = 1,//無傷
        partsDamaged = 2,//一部破損5/8
        CompletelyDamaged = 3,//崩壊1/2
    }
}
