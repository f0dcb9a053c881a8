/*
 * After Initialize receives an IMap, reports tiles as they are added or removed.
 */
using System;
using Mapbox.Map;

namespace Mapbox.Unity.Map
{
	public interface ITileProvider
	{
		event Action<UnwrappedTileId> OnTileAdded;

		event Action<UnwrappedTileId> OnTileRemoved;

		void Initialize(IMap map);
	}
}
