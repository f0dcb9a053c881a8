/*
 * Splits map access into two sides. The read side exposes the centre in mercator and
 * latitude/longitude, the zoom, the scale, the root transform, the tile size and OnInitialized.
 * The write side sets the centre and zoom, and IMap combines both.
 */
using System;
using UnityEngine;
using Mapbox.Map;
using Mapbox.Utils;

namespace Mapbox.Unity.Map
{
	public interface IMapReadable
	{
		Vector2d CenterMercator { get; }

		float WorldRelativeScale { get; }

		Vector2d CenterLatitudeLongitude { get; }

		int Zoom { get; }

		Transform Root { get; }

		float UnityTileSize { get; }

		event Action OnInitialized;
	}

	public interface IMapWritable
	{
		void SetCenterMercator(Vector2d centerMercator);

		void SetCenterLatitudeLongitude(Vector2d centerLatitudeLongitude);

		void SetZoom(int zoom);
	}

	public interface IMap : IMapReadable, IMapWritable
	{
	}
}
