/*
 * Three make stages; None, 0, is the default value.
 */
namespace Shearing
{
    public enum MakeState
    {
        None = 0,
        Start = 1,
        End = 2,
    }
}
