// Stand-in for the Mapbox SDK: double-precision vector and rectangle.
using System;

namespace Mapbox.Utils
{
    /// <summary>
    /// Has only these members; the SDK's Vector2d also has equality operators, Dot, Distance and
    /// Lerp.
    /// </summary>
    public struct Vector2d
    {
        public double x;
        public double y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double magnitude
        {
            get { return Math.Sqrt(x * x + y * y); }
        }

        public Vector2d normalized
        {
            get
            {
                double m = magnitude;
                return m > 1e-12 ? this / m : new Vector2d(0, 0);
            }
        }

        public static Vector2d operator +(Vector2d a, Vector2d b)
        {
            return new Vector2d(a.x + b.x, a.y + b.y);
        }

        public static Vector2d operator -(Vector2d a, Vector2d b)
        {
            return new Vector2d(a.x - b.x, a.y - b.y);
        }

        public static Vector2d operator *(Vector2d a, double d)
        {
            return new Vector2d(a.x * d, a.y * d);
        }

        public static Vector2d operator /(Vector2d a, double d)
        {
            return new Vector2d(a.x / d, a.y / d);
        }
    }

    public struct RectD
    {
        public Vector2d Min;
        public Vector2d Size;

        public RectD(Vector2d min, Vector2d size)
        {
            Min = min;
            Size = size;
        }

        public Vector2d Center
        {
            get { return Min + Size / 2; }
        }
    }
}
