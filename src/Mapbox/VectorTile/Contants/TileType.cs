/*
 * Holds the protobuf field number under which a vector tile stores its layers.
 */
namespace Mapbox.VectorTile.Contants
{

	public enum TileType : int
	{
		Layers = 3
	}
}
