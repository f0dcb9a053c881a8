/*
 * Models a wall building. Its current durability is set from outside, and its maximum comes from a
 * per-level table in Constant. Damage turns the ratio of the two into one of three WallState
 * values.
 */
using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// 城墙
    /// </summary>
    public class CityWall : Building
    {
        private int durability = 0; //城墙耐久度
        private WallState damage;   //城墙是否被破坏的状态
        private float min = 0.30f;   //最小损坏阈值
        private float max = 0.85f;  //最大损坏阈值

        /// <summary>
        /// 构造函数，lv为等级
        /// </summary>
        /// <param name="lv"></param>
        public CityWall(int lv)
        {
            this.ID = "2";
            this.Lv = lv;
            this.MaxLv = 5;
        }

        /// <summary>
        /// 当前耐久值
        /// </summary>
        public int Durability
        {
            get { return durability; }
            set { durability = value; }
        }
        /// <summary>
        /// 最大耐久值
        /// </summary>
        public int MaxDurability
        {
            get
            {
                return Constant.GetCityWallDurability(this.Lv);
            }
        }

        public WallState Damage
        {
            get
            {
                // Level 0 counts as completely damaged without reading the durability table.
                if (Lv == 0)
                {
                    damage = WallState.CompletelyDamaged;
                    return WallState.CompletelyDamaged;
                }
                else
                {
                    // Divides current by maximum durability. With a maximum of 1000, a durability
                    // of 200 gives 0.2 (completely damaged), 500 gives 0.5 (partly damaged) and
                    // 1200 gives 1.2 (intact).
                    float ratio = (float)durability / Constant.GetCityWallDurability(this.Lv);
                    // A ratio exactly equal to min counts as partly damaged; anything at or above
                    // max is intact.
                    if (ratio < min)
                    {
                        damage = WallState.CompletelyDamaged;
                    }
                    else if (ratio >= min && ratio < max)
                    {
                        damage = WallState.partsDamaged;
                    }
                    else
                    {
                        damage = WallState.intact;
                    }
                    return damage;
                }
            }
            // A value set here lasts only until the next read, because the getter always
            // recomputes it.
            set { damage = value; }
        }
    }
}
