/*
 * Holds the level, maximum level and identifier that BigGun, CityWall, Fence, Meadow and WareHouse
 * each set in their constructors.
 */
using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// 牧场建筑类
    /// </summary>
    public class Building
    {
        private int lv = 0;   //建筑物等级
        private int maxlv = 0; //可以升到的最高等级
        private string id = string.Empty;
        public Building() { }

        public int Lv//建筑物等级
        {
            get
            {
                // A level above the maximum is logged and clamped only on read; the stored value
                // is kept. Until MaxLv is set, maxlv is 0, so any positive level reads as 0.
                if (lv > maxlv)
                {
                    Debug.LogError("建筑超出最大等级");
                    return maxlv;
                }
                else
                    return lv;
            }
            set { lv = value; }
        }

        public string ID //id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// 最高等级
        /// </summary>
        public int MaxLv
        {
            get { return maxlv; }
            set { maxlv = value; }
        }
    }
}
