/*
 * Four loading states; State_None, 0, is the default value.
 */
namespace Shearing
{
    public enum LoadState
    {
        State_None = 0,
        State_Loading = 1,
        State_Error = 2,
        State_Complete = 3,
    }
}
