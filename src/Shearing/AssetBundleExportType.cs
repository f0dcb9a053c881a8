/*
 * Export kinds whose values act as bits: RootAsset, 3, equals Asset | Root.
 */
namespace Shearing
{
    /// <summary>
    /// abでエクスポートする種類
    /// </summary>
    public enum AssetBundleExportType
    {
        Asset = 1,
        Root = 2,
        Standalone = 4,
        RootAsset = 3,
    }
}
