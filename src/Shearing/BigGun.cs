using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// 大炮
    /// </summary>
    public class BigGun : Building
    {
        /// <summary>
        /// 构造函数，lv为建筑物等级
        /// </summary>
        /// <param name="lv"></param>
        public BigGun(int lv)
        {
            // Each subclass sets Lv before MaxLv, so while Lv is still above zero, reading it
            // before MaxLv is assigned compares against a maxlv of 0.
            this.ID = "1";
            this.Lv = lv;
            this.MaxLv = 5;
        }

        /// <summary>
        /// 大炮伤害
        /// </summary>
        public float Attack
        {
            get
            {
                // The attack value comes from a lookup on the clamped level, so a level above 5
                // yields the level-5 attack.
                return Constant.GetBigGunAttack(this.Lv);
            }
        }
    }
}
