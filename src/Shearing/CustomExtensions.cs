using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// Conversions between Mapbox.Utils.Vector2d and Vector2.
    /// </summary>
    public static class CustomExtensions
    {
        /// <summary>
        /// Converts the Mapbox.Utils.Vector2d to a Vector2 with the same x y order.
        /// </summary>
        /// <returns>
        /// The new Vector2
        /// </returns>
        /// <param name="v">The Mapbox.Utils.Vector2d to be converted</param>

        public static Vector2 toVector2(this Mapbox.Utils.Vector2d v)
        {
            // The cast to float keeps only about 7 significant digits, so 116.397128 becomes
            // roughly 116.3971.
            return new Vector2((float)v.x, (float)v.y);
        }
        /// <summary>
        /// This swaps x and y, for pairs stored in the opposite order; toVector2dyx swaps them
        /// back.
        /// </summary>
        public static Vector2 toVector2yx(this Mapbox.Utils.Vector2d v)
        {
            return new Vector2((float)v.y, (float)v.x);
        }

        public static Mapbox.Utils.Vector2d toVector2dyx(this Vector2 v)
        {
            return new Mapbox.Utils.Vector2d(v.y, v.x);
        }
        public static Mapbox.Utils.Vector2d toVector2d(this Vector2 v)
        {
            return new Mapbox.Utils.Vector2d(v.x, v.y);
        }
    }
}
