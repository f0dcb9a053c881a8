/*
 * Empty Unity PropertyAttribute used to mark fields; it holds no data or logic.
 */
using UnityEngine;

namespace Mapbox.Unity.Utilities
{
	public class GeocodeAttribute : PropertyAttribute
	{
		public GeocodeAttribute()
		{
		}
	}
}
