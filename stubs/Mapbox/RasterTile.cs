// Stand-in for the Mapbox SDK: a map-image tile fetched through a file source.
using System;
using Mapbox.Platform;

namespace Mapbox.Map
{
    public class RasterTile
    {
        IAsyncRequest _request;
        Action _callback;

        public byte[] Data { get; private set; }

        public bool HasError { get; private set; }

        // False when the callback runs because the tile was cancelled.
        public bool IsCompleted { get; private set; }

        public void Initialize(IFileSource fileSource, CanonicalTileId id, string mapId, Action callback)
        {
            _callback = callback;
            // The uri is just mapId/z/x/y, where the SDK builds a full tile URL for the file
            // source.
            _request = fileSource.Request(mapId + "/" + id, response =>
            {
                Data = response.Data;
                HasError = response.HasError;
                IsCompleted = true;
                Finish();
            }, 10, id, mapId);
        }

        public void Cancel()
        {
            if (_request != null && !IsCompleted)
            {
                _request.Cancel();
                Finish();
            }
        }

        void Finish()
        {
            Action callback = _callback;
            _callback = null;
            if (callback != null)
            {
                callback();
            }
        }
    }
}
