/*
 * Asks the shared MapPastureManager to show pastures for a tile whenever the tile registers or is
 * updated. The manager is static and set through SetPastureManager, which MyMapSystem calls in
 * Initialize; it must be set before any tile reaches this factory. Unregistering does nothing
 * here.
 */
using UnityEngine;
using System.Collections.Generic;
using Mapbox.Unity.MeshGeneration.Factories;
using Mapbox.Unity.MeshGeneration.Data;
using Mapbox.Map;

namespace Shearing
{
    [CreateAssetMenu(menuName = "Mapbox/Factories/Pasture Factory")]
    public class PastureFactory : AbstractTileFactory
    {
        [SerializeField]
        private float tileSize = 100;

        [SerializeField]
        private int baseXDisposeBuff = 5;

        [SerializeField]
        private int baseYDisposeBuff = 4;

        Dictionary<UnityTile, List<PastureController>> tilePastureDic = new Dictionary<UnityTile, List<PastureController>>();

        private static MapPastureManager _mapPastureManager;

        public static void SetPastureManager(MapPastureManager mapPastureManager)
        {
            _mapPastureManager = mapPastureManager;
        }

        internal override void OnInitialized()
        {
            

        }

        public override void UpdateTile(UnityTile tile)
        {
            _mapPastureManager.RequestDisplayPasture(tile.UnwrappedTileId);
        }
        internal override void OnRegistered(UnityTile tile)
        {
            // The request is synchronous from this side, so Progress rises and falls within the
            // same call.
            Progress++;

            _mapPastureManager.RequestDisplayPasture(tile.UnwrappedTileId);

            Progress--;
        }

        

        internal override void OnUnregistered(UnityTile tile)
        {
            
        }

        
    }
}
