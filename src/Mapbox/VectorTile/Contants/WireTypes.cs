/*
 * Lists protobuf wire types; UNDEFINED, 99, is a sentinel outside the protobuf set.
 */
namespace Mapbox.VectorTile.Contants
{

	public enum WireTypes : int
	{
		VARINT = 0,
		FIXED64 = 1,
		BYTES = 2,
		FIXED32 = 5,
		UNDEFINED = 99
	}
}
