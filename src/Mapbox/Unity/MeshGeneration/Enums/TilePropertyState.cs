/*
 * Load status of a tile property: none, loading, loaded or error.
 */
namespace Mapbox.Unity.MeshGeneration.Enums
{
	public enum TilePropertyState
	{
		None,
		Loading,
		Loaded,
		Error
	}
}
