// Stand-in for the Mapbox SDK: tile ids and the tile under a coordinate.
using System;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;

namespace Mapbox.Map
{
    public struct CanonicalTileId
    {
        public readonly int Z;
        public readonly int X;
        public readonly int Y;

        public CanonicalTileId(int z, int x, int y)
        {
            Z = z;
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return Z + "/" + X + "/" + Y;
        }
    }

    // A tile id whose X may lie outside the world's range (the map wraps around east-west).
    public struct UnwrappedTileId : IEquatable<UnwrappedTileId>
    {
        public readonly int Z;
        public readonly int X;
        public readonly int Y;

        public UnwrappedTileId(int z, int x, int y)
        {
            Z = z;
            X = x;
            Y = y;
        }

        public CanonicalTileId Canonical
        {
            get
            {
                int n = 1 << Z;
                return new CanonicalTileId(Z, ((X % n) + n) % n, Y);
            }
        }

        public bool Equals(UnwrappedTileId other)
        {
            return Z == other.Z && X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is UnwrappedTileId && Equals((UnwrappedTileId)obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Z, X, Y);
        }

        public override string ToString()
        {
            return Z + "/" + X + "/" + Y;
        }
    }

    public static class TileCover
    {
        // latLon: x latitude, y longitude.
        public static UnwrappedTileId CoordinateToTileId(Vector2d latLon, int zoom)
        {
            Vector2d t = Conversions.LatitudeLongitudeToTileId(latLon.x, latLon.y, zoom);
            return new UnwrappedTileId(zoom, (int)Math.Floor(t.x), (int)Math.Floor(t.y));
        }
    }
}
