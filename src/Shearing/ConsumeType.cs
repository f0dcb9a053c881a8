/*
 * Numbers spent currency from zero, unlike PropertyID where Wool is 1.
 */
namespace Shearing
{
    public enum ConsumeType
    {
        Wool = 0,
        GoldWool = 1,
    }
}
