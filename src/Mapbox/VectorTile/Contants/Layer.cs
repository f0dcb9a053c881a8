/*
 * Numeric tags for layer fields (Name 1 through Extent 5, Version 15) and for feature fields (Id 1
 * through Raster 5).
 */
using System;

namespace Mapbox.VectorTile.Contants
{
	public enum LayerType
	{
		Version = 15,
		Name = 1,
		Features = 2,
		Keys = 3,
		Values = 4,
		Extent = 5
	}

	public enum FeatureType
	{
		Id = 1,
		Tags = 2,
		Type = 3,
		Geometry = 4,
		Raster = 5
	}
}
