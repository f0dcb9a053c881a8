// Stand-in for the Unity engine: float maths and random numbers.
using System;

namespace UnityEngine
{
    public static partial class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public const float Infinity = float.PositiveInfinity;

        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Min(float a, float b) => a < b ? a : b;
        /// <summary>
        /// Unlike Unity, which returns 0 for an empty array, an empty array throws here.
        /// </summary>
        public static float Min(params float[] v) { float r = v[0]; foreach (float f in v) r = f < r ? f : r; return r; }
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        /// <summary>
        /// As with Min, an empty array throws here, unlike Unity, which returns 0.
        /// </summary>
        public static float Max(params float[] v) { float r = v[0]; foreach (float f in v) r = f > r ? f : r; return r; }
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0, 1);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0, length);

        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Tan(float f) => (float)Math.Tan(f);

        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static partial class Random
    {
        static readonly System.Random rng = new System.Random();

        // 0..1, both ends included.
        static float value { get { lock (rng) return (float)(rng.Next(0, 16777217) / 16777216.0); } }

        // max exclusive; with min > max the result lies in (max, min].
        public static int Range(int min, int max)
        {
            lock (rng)
            {
                return min < max ? min + rng.Next(max - min) : min > max ? min - rng.Next(min - max) : min;
            }
        }

        // max inclusive.
        public static float Range(float min, float max) => min + (max - min) * value;
    }
}
