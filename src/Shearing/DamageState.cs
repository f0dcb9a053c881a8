namespace Shearing
{
    /// <summary>
    /// 壊れた時の進化段階
    /// </summary>
    public enum DamageState
    {
        /// <summary>
        /// This starts at 1, so default(DamageState) is 0 and matches no member.
        /// </summary>
        intact = 1,//無傷
        partsDamaged = 2,//一部破損5/8
        CompletelyDamaged = 3,//崩壊1/2
    }
}
