/*
 * Vector tile geometry kinds; Description attributes give display names, which UNKNOWN lacks.
 */
using System.ComponentModel;

namespace Mapbox.VectorTile.Geometry
{

	public enum GeomType
	{
		UNKNOWN = 0,
		[Description("Point")]
		POINT = 1,
		[Description("LineString")]
		LINESTRING = 2,
		[Description("Polygon")] POLYGON = 3
	}
}
