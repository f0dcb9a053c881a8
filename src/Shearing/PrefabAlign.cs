/*
 * Prefab alignments; INVALID, 0, is what an unset value defaults to.
 */
namespace Shearing
{
    public enum PrefabAlign
    {
        INVALID = 0,
        LEFT = 1,
        MIDDLE = 2,
        RIGHT = 3,
    }
}
