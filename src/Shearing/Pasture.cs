/*
 * Models a player's pasture: its level, nickname, GPS position, durability, shield flag and five
 * buildings. Setting the level also resets durability to that level's maximum from Constant.
 * Damage compares current durability with that maximum to pick one of three DamageState values.
 * Two pastures are equal when their nicknames match and their positions lie less than one unit
 * apart. The hash uses only the nickname, so equal pastures share a hash.
 */
using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// 牧场  
    /// </summary>
    public class Pasture
    {
        /// <summary>
        /// Upper bound the Lv getter clamps reads to.
        /// </summary>
        public const int MaxLv = 5;
        private int id;
        private int lv;  //当前等级

        private string nickName; //昵称

        private Vector2 gps; //gps坐标
        private int durability; //当前耐久值
        private DamageState damage; //牧场是否被破坏的状态
        private float min = 0.0f;   //最小损坏阈值
        /// <summary>
        /// A durability ratio above zero but below this counts as partly damaged; a ratio at or
        /// above it counts as intact.
        /// </summary>
        private float max = 0.7f;  //最大损坏阈值

        private bool isShield;  //是否免笔攻击

        private BigGun bigGun;  //大炮
        private CityWall cityWall; //城墙
        private Fence fence;  //栅栏
        private WareHouse wareHouse; //仓库
        private Meadow meadow; //草地

        /// <summary>
        /// 牧场构造函数
        /// </summary>
        /// <param name="lv">当前等级</param>
        /// <param name="nickName">昵称</param>
        /// <param name="gps">GPS</param>
        /// <param name="durability">当前耐久值</param>
        /// <param name="bigGun">大炮</param>
        /// <param name="cityWall">城墙</param>
        /// <param name="fence">栅栏</param>
        /// <param name="wareHouse">仓库</param>
        /// <param name="meadow">草地</param>
        /// <param name="id">牧场编号</param>
        public Pasture(int lv, string nickName, Vector2 gps, int durability, BigGun bigGun, CityWall cityWall,
                       Fence fence, WareHouse wareHouse, Meadow meadow, int id)
        {
            // Order matters here. The Lv setter overwrites durability with the level's maximum, so
            // Durability is assigned afterwards to keep the value passed in.
            this.Lv = lv;
            this.NickName = nickName;
            this.Gps = gps;
            this.Durability = durability;
            this.BigGun = bigGun;
            this.CityWall = cityWall;
            this.Fence = fence;
            this.WareHouse = wareHouse;
            this.Meadow = meadow;
            this.id = id;
        }

        /// <summary>
        /// 当前等级
        /// </summary>
        public int Lv
        {
            get
            {
                // A level above 5 logs an error and reads as 5; the stored level itself is not
                // changed.
                if (lv > Pasture.MaxLv)
                {
                    Debug.LogError("牧场超出最大等级");
                    return Pasture.MaxLv;
                }
                else
                    return lv;
            }
            set
            {
                // Every assignment, even of the same level, refills durability to that level's
                // maximum.
                this.durability = Constant.GetPastureDurability(value);
                lv = value;
            }
        }

        /// <summary>
        /// 昵称
        /// </summary>
        public string NickName
        {
            get { return nickName; }
            set { nickName = value; }
        }

        /// <summary>
        /// gps坐标
        /// </summary>
        public Vector2 Gps
        {
            get { return gps; }
            set { gps = value; }
        }

        /// <summary>
        /// 大炮
        /// </summary>
        public BigGun BigGun
        {
            get { return bigGun; }
            set { bigGun = value; }
        }

        /// <summary>
        /// 城墙
        /// </summary>
        public CityWall CityWall
        {
            get { return cityWall; }
            set { cityWall = value; }
        }

        /// <summary>
        /// 栅栏
        /// </summary>
        public Fence Fence
        {
            get { return fence; }
            set { fence = value; }
        }

        /// <summary>
        /// 仓库
        /// </summary>
        public WareHouse WareHouse
        {
            get { return wareHouse; }
            set { wareHouse = value; }
        }

        /// <summary>
        /// 草地
        /// </summary>
        public Meadow Meadow
        {
            get { return meadow; }
            set { meadow = value; }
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
        /// 牧场id
        /// </summary>
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// 免笔是否开启
        /// </summary>
        public bool IsShield
        {
            get { return isShield; }
            set { isShield = value; }
        }

        /// <summary>
        /// 牧场是否被破坏的状态
        /// </summary>
        public DamageState Damage
        {
            get
            {
                // Passes the raw field lv, not the clamped Lv. With a maximum of 1000, a
                // durability of 0 or less is completely damaged, 400 gives 0.4 (partly damaged)
                // and 700 gives 0.7 (intact).
                float ratio = Durability * 1.0f / Constant.GetPastureDurability(lv);
                if (ratio <= 0)
                {
                    damage = DamageState.CompletelyDamaged;
                }
                else if (ratio > 0 && ratio < max)
                {
                    damage = DamageState.partsDamaged;
                }
                else
                {
                    damage = DamageState.intact;
                }

                return damage;
            }
            set
            {
                // The stored value lasts only until the next read, because the getter always
                // recomputes it.
                this.damage = value;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // This is an exact type check, so an instance of a subclass never equals a Pasture.
            if (obj.GetType() != typeof(Pasture))
            {
                return false;
            }
            Pasture other = (Pasture)obj;
            if (this.nickName != other.nickName)
            {
                return false;
            }
            // The dot product of the difference with itself is the squared distance. For example,
            // (0,0) and (0.6,0.6) give 0.72, which is under 1, so they match.
            if (Vector2.Dot(other.gps - this.gps, other.gps - this.gps) < 1)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Only the nickname is hashed, because positions within one unit of each other differ
            // yet must still produce equal hashes.
            return nickName.GetHashCode();
        }

    }
}
