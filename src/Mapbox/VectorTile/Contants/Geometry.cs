/*
 * Geometry command codes (MoveTo 1, LineTo 2, ClosePath 7) and numbered geometry types, from
 * Unknown 0 to Raster 4.
 */
namespace Mapbox.VectorTile.Contants
{
	public enum Commands
	{
		MoveTo = 1,
		LineTo = 2,
		ClosePath = 7
	}


	public enum GeomType
	{
		Unknown = 0,
		Point = 1,
		Line = 2,
		Polygon = 3,
		Raster = 4
	}
}
