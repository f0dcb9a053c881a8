/*
 * Identifies each prop by number, grouped in ranges: currencies below 100, then blocks of hundreds
 * and thousands.
 */
namespace Shearing
{
    public enum PropertyID
    {
        None = 0,
        Wool = 1,
        GoldWool = 2,
    
        Worm = 101,
        HotWater = 102,
        Torch = 103,
        Knife = 104,
        Mower = 105,
        Defoliant = 106,
        Thunder = 107,
        Mortar = 201,
        Grenade = 202,
        CityBullet = 203,
        RuinBullet = 204,
        Aerolite = 205,
        Shield = 301,
        HerdingDog = 302,
        Thief = 303,
        Cloaking = 304,
        Drone = 305,
        Spy = 306,
        Fodder = 307,
        Cannon = 308,
        Plunder = 309,
        RepairBot = 310,

        /// <summary>
        /// Each box id is 1000 plus its PropRarity value, e.g. RareBox 1002 = 1000 + Rare 2.
        /// </summary>
        NormalBox = 1001,
        RareBox = 1002,
        PerfectBox = 1003,

        /// <summary>
        /// Debris ids follow PropType order: Personal, Pasture, Special.
        /// </summary>
        Debris_Personal = 2001,                                     
        Debris_Pasture = 2002,
        Debris_Special = 2003,

        ReNameCard = 3001,//牧場改名アイテム
    }
}
