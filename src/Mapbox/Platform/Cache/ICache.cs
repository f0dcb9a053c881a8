using Mapbox.Map;

namespace Mapbox.Platform.Cache
{
	/// <summary>
	/// Entries are keyed by the pair of map id and canonical tile id.
	/// </summary>
	public interface ICache
	{
		/// <summary>
		/// Unsigned, so the size limit can never be negative.
		/// </summary>
		uint MaxCacheSize { get; }

		/// <summary>
		/// Puts provided data to the cache
		/// </summary>
		/// <param name="mapId">Map id.</param>
		/// <param name="tileId">Tile id.</param>
		/// <param name="data">Data.</param>
		void Add(string mapId, CanonicalTileId tileId, byte[] data);

		/// <summary>
		/// Gets data for a tile from cache
		/// </summary>
		/// <returns>The data.</returns>
		/// <param name="mapId">Map id.</param>
		/// <param name="tileId">Tile id.</param>
		byte[] Get(string mapId, CanonicalTileId tileId);

		/// <summary>
		/// Clears the cache.
		/// </summary>
		void Clear();

		/// <summary>
		/// Clears cached data for a given map id.
		/// </summary>
		/// <param name="mapId">Map id.</param>
		void Clear(string mapId);
	}
}
