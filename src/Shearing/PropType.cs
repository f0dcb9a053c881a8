/*
 * Seven prop categories numbered 0 to 6, Wool being the default.
 */
namespace Shearing
{
    public enum PropType
    {
        Wool = 0,
        Personal = 1,
        Pasture = 2,
        Special = 3,
        TreasureBox = 4,
        Debris = 5,
        ReName = 6,
    }
}
