// Stand-in for the Mapbox SDK: the tile server, which answers every request with a blank tile.
using System;
using System.Collections;
using Mapbox.Map;
using Mapbox.Platform;
using Mapbox.Unity.Utilities;
using UnityEngine;

namespace Mapbox.Platform
{
    public class Response
    {
        public byte[] Data;
        public bool HasError;
    }
}

namespace Mapbox.Unity
{
    public class MapboxAccess : IFileSource
    {
        static MapboxAccess _instance;

        // A 1x1 light grey PNG.
        static readonly byte[] BlankTile = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mN49+4ZAAWQAsOM31WEAAAAAElFTkSuQmCC");

        public static MapboxAccess Instance
        {
            get { return _instance ?? (_instance = new MapboxAccess()); }
        }

        /// <summary>
        /// Unlike the SDK's MapboxAccess, which downloads from the Mapbox service, this stub
        /// ignores every argument but callback and answers one frame later with the fixed image,
        /// never an error.
        /// </summary>
        public IAsyncRequest Request(string uri, Action<Response> callback, int timeout = 10, CanonicalTileId tileId = default(CanonicalTileId), string mapId = null)
        {
            var request = new BlankRequest();
            Runnable.Run(request.Answer(callback));
            return request;
        }

        public void SetLocationCollectionState(bool enable)
        {
            PlayerPrefs.SetInt("MapboxLocationCollection", enable ? 1 : 0);
        }

        // Answers on a later frame, as a download would.
        class BlankRequest : IAsyncRequest
        {
            bool _cancelled;

            public bool IsCompleted { get; private set; }

            public void Cancel()
            {
                _cancelled = true;
            }

            public IEnumerator Answer(Action<Response> callback)
            {
                yield return null;
                if (_cancelled)
                {
                    yield break;
                }
                IsCompleted = true;
                callback(new Response { Data = BlankTile });
            }
        }
    }
}
