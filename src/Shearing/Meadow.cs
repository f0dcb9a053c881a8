using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// 草地
    /// </summary>
    public class Meadow : Building
    {
        /// <summary>
        /// 构造函数，lv为等级
        /// </summary>
        /// <param name="lv"></param>
        public Meadow(int lv)
        {
            // ID "5" marks the meadow, and the maximum level is 5.
            this.ID = "5";
            this.Lv = lv;
            this.MaxLv = 5;
        }

        /// <summary>
        /// 生产速度
        /// </summary>
        public float ProductionSpeed
        {
            get
            {
                // The production bonus is looked up by clamped level.
                return Constant.GetMeadowAddition(this.Lv);
            }
        }
    }
}
