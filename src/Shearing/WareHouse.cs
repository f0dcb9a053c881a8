using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// 仓库类
    /// </summary>
    public class WareHouse : Building
    {
        /// <summary>
        /// 构造函数，lv为等级
        /// </summary>
        /// <param name="lv"></param>
        public WareHouse(int lv)
        {
            // ID "4" marks the warehouse, and the maximum level is 5.
            this.ID = "4";
            this.Lv = lv;
            this.MaxLv = 5;
        }

        /// <summary>
        /// 防御比
        /// </summary>
        public float Defense
        {
            get
            {
                // The defence ratio is looked up by clamped level.
                return Constant.GetWareHouseDefence(this.Lv);
            }
        }
    }
}
