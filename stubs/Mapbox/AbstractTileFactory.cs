// Stand-in for the Mapbox SDK: base of the factories that dress each map tile.
using System;
using Mapbox.Platform;
using Mapbox.Unity.Map;
using Mapbox.Unity.MeshGeneration.Data;
using UnityEngine;

namespace Mapbox.Unity.MeshGeneration.Factories
{
    public abstract class AbstractTileFactory : ScriptableObject
    {
        protected IFileSource _fileSource;
        int _progress;

        public ModuleState State { get; private set; }

        public event Action<AbstractTileFactory> OnFactoryStateChanged = delegate { };

        // Work in hand: Working while above zero, Finished when back to zero.
        protected int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                var state = value > 0 ? ModuleState.Working : ModuleState.Finished;
                if (state != State)
                {
                    State = state;
                    OnFactoryStateChanged(this);
                }
            }
        }

        public void Initialize(IFileSource fileSource)
        {
            _fileSource = fileSource;
            OnInitialized();
        }

        public void Register(UnityTile tile)
        {
            OnRegistered(tile);
        }

        public void Unregister(UnityTile tile)
        {
            OnUnregistered(tile);
        }

        public virtual void UpdateTile(UnityTile tile)
        {
        }

        internal abstract void OnInitialized();

        internal abstract void OnRegistered(UnityTile tile);

        internal abstract void OnUnregistered(UnityTile tile);
    }
}
