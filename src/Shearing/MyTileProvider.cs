/*
 * Keeps a window of map tiles loaded around the point where the main camera's view center meets
 * the ground. Every half second, Update casts a ray through the viewport center onto the y = 0
 * plane, converts the hit to latitude and longitude, and finds the tile that holds it. When that
 * tile changes, it adds a grid of tiles around it and removes tiles beyond a wider grid.
 * OnTileAdded and OnTileRemoved report each change, and Update does nothing until Initialize has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mapbox.Map;
using Mapbox.Unity.Constants;
using Mapbox.Unity.Map;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// The map tile provider. Attach this to subscribe to a map instance's update pulse.
    /// <see cref="Mapbox.Unity.Map.AbstractMap"/>
    /// </summary>
    public class MyTileProvider : ITileProvider
    {
        /// <summary>
        /// Starting with empty delegates lets the events be raised when nothing has subscribed.
        /// </summary>
        public event Action<UnwrappedTileId> OnTileAdded = delegate { };
        public event Action<UnwrappedTileId> OnTileRemoved = delegate { };

        /// <summary>
        /// Tiles within ±5 in x and ±3 in y of the center tile are loaded, but only tiles beyond ±7
        /// and ±5 are dropped. This gap keeps already-loaded tiles through small moves.
        /// </summary>
        private int visibleBufferX = 5;
        private int visibleBufferY = 3;
        private int disposeBufferX = 7;
        private int disposeBufferY = 5;

        /// <summary>
        /// The map.
        /// </summary>
        protected IMap _map;

        /// <summary>
        /// The active tiles.
        /// </summary>
        protected Dictionary<UnwrappedTileId, byte> _activeTiles = new Dictionary<UnwrappedTileId, byte>();

        private bool initialized = false;

        /// <summary>
        /// Camera.main is read once, on the first Initialize.
        /// </summary>
        private Camera camera;
        private const float updateInterval = 0.5f;
        Vector3 viewportTarget;
        Plane groundPlane;
        Ray ray;
        float hitDistance;
        float elapsedTime;

        private Vector2d currentLatitudeLongitude;

        UnwrappedTileId cachedTile;
        UnwrappedTileId currentTile;

        #region 初始化及释放

        /// <inheritdoc />
        public void Initialize(IMap map)
        {
            if (!initialized)
            {
                groundPlane = new Plane(Vector3.up, Mapbox.Unity.Constants.Math.Vector3Zero);
                viewportTarget = new Vector3(0.5f, 0.5f, 0);
                camera = Camera.main;
                initialized = true;
            }
            // Active tiles are cleared without raising OnTileRemoved. The cached tile is set to an
            // id that no real tile matches, so the next tick rebuilds the grid.
            _activeTiles.Clear();
            _map = map;
            cachedTile = new UnwrappedTileId(-1, -1, -1);
        }
        #endregion

        /// <summary>
        /// 地图刷新
        /// </summary>
        public void Update()
        {

            if (!initialized)
            {
                return;
            }

            elapsedTime += Time.deltaTime;
            if (elapsedTime >= updateInterval)
            {
                // The timer restarts at zero, so time past the interval is dropped.
                elapsedTime = 0;

                ray = camera.ViewportPointToRay(viewportTarget);

                // Raycast fails when the ray is parallel to the ground or points away from it, and
                // nothing changes on that tick.
                if (groundPlane.Raycast(ray, out hitDistance))
                {

                    currentLatitudeLongitude = ray.GetPoint(hitDistance).GetGeoPosition(_map.CenterMercator, _map.WorldRelativeScale);
                    currentTile = TileCover.CoordinateToTileId(currentLatitudeLongitude, _map.Zoom);

                    if (!currentTile.Equals(cachedTile))
                    {
                        // With the center tile at x 100, y 50, this adds x 95..105 and y 47..53,
                        // which is 77 tiles; AddTile skips tiles that are already active.
                        for (int x = currentTile.X - visibleBufferX; x <= currentTile.X + visibleBufferX; x++)
                        {
                            for (int y = currentTile.Y - visibleBufferY; y <= currentTile.Y + visibleBufferY; y++)
                            {
                                AddTile(new UnwrappedTileId(_map.Zoom, x, y));
                            }
                        }
                        cachedTile = currentTile;
                        // Cleanup runs after the adds, and the removal range lies outside the
                        // added grid, so no tile is removed and re-added in the same tick.
                        Cleanup(currentTile);
                    }
                }
            }
        }

        #region 释放

        public void Release()
        {

        }

        #endregion

        protected void AddTile(UnwrappedTileId tile)
        {
            // Duplicate adds are ignored, so OnTileAdded fires once per tile while it stays
            // active. Only the dictionary keys are read in this class.
            if (_activeTiles.ContainsKey(tile))
            {
                return;
            }
            _activeTiles.Add(tile, (byte)0);
            OnTileAdded(tile);
        }

        protected void RemoveTile(UnwrappedTileId tile)
        {
            if (!_activeTiles.ContainsKey(tile))
            {
                return;
            }
            _activeTiles.Remove(tile);
            OnTileRemoved(tile);
        }

        private void Cleanup(UnwrappedTileId currentTile)
        {
            // Keys are copied first because removing from a Dictionary while enumerating it
            // throws. For example, after a move from x 100 to 103, tiles at x 95 fall below 96 and
            // are removed.
            List<UnwrappedTileId> tiles = _activeTiles.Keys.ToList();
            var count = tiles.Count;

            for (int i = count - 1; i >= 0; i--)
            {
                var tile = tiles[i];
                bool remove = false;
                remove = tile.X > currentTile.X + disposeBufferX || tile.X < currentTile.X - disposeBufferX;
                remove = remove || (tile.Y > currentTile.Y + disposeBufferY || tile.Y < currentTile.Y - disposeBufferY);
                if (remove)
                {
                    RemoveTile(tile);
                }
            }
        }
    }
}
