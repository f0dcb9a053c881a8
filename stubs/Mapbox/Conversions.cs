// Stand-in for the Mapbox SDK: Web-Mercator (EPSG:3857) maths with 256-px tiles.
using System;
using Mapbox.Map;
using Mapbox.Utils;
using UnityEngine;

namespace Mapbox.Unity.Utilities
{
    // Geographic points are Vector2d(latitude, longitude); Mercator meters are Vector2d(east, north).
    public static class Conversions
    {
        const double EarthRadius = 6378137;
        const double OriginShift = Math.PI * EarthRadius;
        const double TileSize = 256;

        public static Vector2d LatLonToMeters(Vector2d latLon)
        {
            double mx = latLon.y * OriginShift / 180;
            double my = Math.Log(Math.Tan((90 + latLon.x) * Math.PI / 360)) * EarthRadius;
            return new Vector2d(mx, my);
        }

        public static Vector2d MetersToLatLon(Vector2d m)
        {
            double lon = m.x / OriginShift * 180;
            double lat = 180 / Math.PI * (2 * Math.Atan(Math.Exp(m.y / EarthRadius)) - Math.PI / 2);
            return new Vector2d(lat, lon);
        }

        // Fractional tile coordinates (x east, y south) of a point at a zoom.
        public static Vector2d LatitudeLongitudeToTileId(double latitude, double longitude, int zoom)
        {
            double n = Math.Pow(2, zoom);
            double lat = latitude * Math.PI / 180;
            double x = (longitude + 180) / 360 * n;
            double y = (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * n;
            return new Vector2d(x, y);
        }

        public static Vector2d TileIdToCenterLatitudeLongitude(int x, int y, int zoom)
        {
            return MetersToLatLon(TileBounds(new Vector2(x, y), zoom).Center);
        }

        public static RectD TileBounds(UnwrappedTileId id)
        {
            return TileBounds(new Vector2(id.X, id.Y), id.Z);
        }

        // Mercator bounds of a tile: Min is its south-west corner.
        public static RectD TileBounds(Vector2 tile, int zoom)
        {
            double span = 2 * OriginShift / Math.Pow(2, zoom);
            var min = new Vector2d(tile.x * span - OriginShift, OriginShift - (tile.y + 1) * span);
            return new RectD(min, new Vector2d(span, span));
        }

        // Meters one pixel covers on the ground at a latitude and zoom.
        public static float GetTileScaleInMeters(float latitude, int zoom)
        {
            return (float)(2 * OriginShift * Math.Cos(latitude * Math.PI / 180) / (TileSize * Math.Pow(2, zoom)));
        }

        // World position (x east, y north) of a point, relative to a Mercator reference and scaled.
        public static Vector2d GeoToWorldPosition(this Vector2d latLon, Vector2d refPoint, float scale = 1)
        {
            return (LatLonToMeters(latLon) - refPoint) * scale;
        }

        public static Vector2d GetGeoPosition(this Vector3 position, Vector2d refPoint, float scale = 1)
        {
            return MetersToLatLon(new Vector2d(position.x, position.z) / scale + refPoint);
        }
    }

    public static class VectorExtensions
    {
        public static Vector2 ToVector2xz(this Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }

        public static Vector3 ToVector3xz(this Vector2 v)
        {
            return new Vector3(v.x, 0, v.y);
        }
    }
}
