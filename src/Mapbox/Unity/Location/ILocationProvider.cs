/*
 * Exposes the current location as a Vector2d and raises events when the location or heading
 * updates.
 */
using System;
using Mapbox.Utils;
namespace Mapbox.Unity.Location
{
	public interface ILocationProvider
	{
		Vector2d Location { get; }
		event EventHandler<LocationUpdatedEventArgs> OnLocationUpdated;
		event EventHandler<HeadingUpdatedEventArgs> OnHeadingUpdated;
	}
}
