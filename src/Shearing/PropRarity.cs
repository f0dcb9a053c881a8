/*
 * Rarity tiers start at 1, so default 0 matches no member.
 */
namespace Shearing
{
    public enum PropRarity
    {
        Normal = 1,
        Rare = 2,
        Perfect = 3,
    }
}
