/*
 * Two load directions; DOWN, 0, is also the default value.
 */
namespace Shearing
{
    public enum LoadDirection
    {
        DOWN = 0,
        UP = 1,
    }
}
