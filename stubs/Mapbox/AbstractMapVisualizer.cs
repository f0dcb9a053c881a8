// Stand-in for the Mapbox SDK: makes, places and pools the tile objects and runs the factories on them.
using System;
using System.Collections.Generic;
using Mapbox.Map;
using Mapbox.Platform;
using Mapbox.Unity.MeshGeneration.Data;
using Mapbox.Unity.MeshGeneration.Factories;
using UnityEngine;

namespace Mapbox.Unity.Map
{
    public abstract class AbstractMapVisualizer : ScriptableObject
    {
        public List<AbstractTileFactory> Factories = new List<AbstractTileFactory>();

        protected IMap _map;
        protected Dictionary<UnwrappedTileId, UnityTile> _activeTiles = new Dictionary<UnwrappedTileId, UnityTile>();
        protected Queue<UnityTile> _inactiveTiles = new Queue<UnityTile>();
        ModuleState _state;
        bool _loading;

        public event Action<ModuleState> OnMapVisualizerStateChanged = delegate { };

        public ModuleState State
        {
            get { return _state; }
            private set
            {
                if (_state != value)
                {
                    _state = value;
                    OnMapVisualizerStateChanged(value);
                }
            }
        }

        // Also called again on a zoom change: the old tiles go back to the pool.
        public virtual void Initialize(IMap map, IFileSource fileSource)
        {
            foreach (var id in new List<UnwrappedTileId>(_activeTiles.Keys))
            {
                DisposeTile(id);
            }
            _map = map;
            State = ModuleState.Initialized;
            foreach (var factory in Factories)
            {
                factory.OnFactoryStateChanged -= UpdateState;
                factory.OnFactoryStateChanged += UpdateState;
                factory.Initialize(fileSource);
            }
        }

        public virtual void LoadTile(UnwrappedTileId tileId)
        {
            if (_activeTiles.ContainsKey(tileId))
            {
                return;
            }
            UnityTile tile = null;
            while (tile == null && _inactiveTiles.Count > 0)
            {
                tile = _inactiveTiles.Dequeue();
            }
            if (tile == null)
            {
                tile = new GameObject().AddComponent<UnityTile>();
            }
            tile.transform.SetParent(_map.Root, false);
            tile.Initialize(tileId);
            PlaceTile(tileId, tile, _map);
            _activeTiles.Add(tileId, tile);

            _loading = true;
            foreach (var factory in Factories)
            {
                factory.Register(tile);
            }
            _loading = false;
            UpdateState(null);
        }

        public virtual void DisposeTile(UnwrappedTileId tileId)
        {
            UnityTile tile;
            if (!_activeTiles.TryGetValue(tileId, out tile))
            {
                return;
            }
            _activeTiles.Remove(tileId);
            foreach (var factory in Factories)
            {
                factory.Unregister(tile);
            }
            // This stub never calls tile.Recycle before pooling, unlike Mapbox, which recycles a
            // disposed tile. As a result, a pooled tile keeps its pending downloads and its old
            // image.
            if (tile != null)
            {
                tile.gameObject.SetActive(false);
                _inactiveTiles.Enqueue(tile);
            }
        }

        // Removes every tile object.
        public virtual void Destroy()
        {
            foreach (var id in new List<UnwrappedTileId>(_activeTiles.Keys))
            {
                DisposeTile(id);
            }
            foreach (var tile in _inactiveTiles)
            {
                if (tile != null)
                {
                    UnityEngine.Object.Destroy(tile.gameObject);
                }
            }
            _inactiveTiles.Clear();
            foreach (var factory in Factories)
            {
                factory.OnFactoryStateChanged -= UpdateState;
            }
        }

        protected abstract void PlaceTile(UnwrappedTileId tileId, UnityTile tile, IMapReadable map);

        void UpdateState(AbstractTileFactory changed)
        {
            if (_loading)
            {
                return;
            }
            foreach (var factory in Factories)
            {
                if (factory.State == ModuleState.Working)
                {
                    State = ModuleState.Working;
                    return;
                }
            }
            State = ModuleState.Finished;
        }
    }
}
