/*
 * Names the field numbers of a vector tile value, one per typed value kind.
 */
namespace Mapbox.VectorTile.Contants
{
	public enum ValueType : int
	{
		String = 1,
		Float = 2,
		Double = 3,
		Int = 4,
		UInt = 5,
		SInt = 6,
		Bool = 7
	}
}
