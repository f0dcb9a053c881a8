using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// 栅栏
    /// </summary>
    public class Fence : Building
    {
        /// <summary>
        /// 构造函数，lv为等级
        /// </summary>
        /// <param name="lv"></param>
        public Fence(int lv)
        {
            // ID "3" marks the fence among the building types, and the maximum level is 5 as for
            // the other buildings.
            this.ID = "3";
            this.Lv = lv;
            this.MaxLv = 5;
        }

        /// <summary>
        /// 防盗百分比
        /// </summary>
        public float PreventSteal
        {
            get
            {
                // The theft-prevention percentage is looked up by clamped level.
                return Constant.GetFenceDefence(this.Lv);
            }
        }
    }
}
