/*
 * Issues a request for a URI, delivers the Response to the callback, and returns a cancellable
 * handle.
 */
namespace Mapbox.Platform
{
	using Mapbox.Map;
	using System;

	public interface IFileSource
	{
		IAsyncRequest Request(string uri, Action<Response> callback, int timeout = 10, CanonicalTileId tileId = default(CanonicalTileId), string mapId = null);
	}
}
