// Stand-in for the Mapbox SDK: the game object of one map tile.
using System.Collections.Generic;
using Mapbox.Map;
using Mapbox.Unity.MeshGeneration.Enums;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using UnityEngine;

namespace Mapbox.Unity.MeshGeneration.Data
{
    public class UnityTile : MonoBehaviour
    {
        MeshRenderer _meshRenderer;
        MeshFilter _meshFilter;
        Collider _collider;
        Texture2D _rasterData;
        readonly List<RasterTile> _tiles = new List<RasterTile>();

        public UnwrappedTileId UnwrappedTileId { get; private set; }

        public CanonicalTileId CanonicalTileId
        {
            get { return UnwrappedTileId.Canonical; }
        }

        // Web-Mercator bounds of the tile.
        public RectD Rect { get; private set; }

        public TilePropertyState RasterDataState { get; set; }

        public MeshRenderer MeshRenderer
        {
            get { return _meshRenderer != null ? _meshRenderer : (_meshRenderer = GetComponent<MeshRenderer>()); }
        }

        public MeshFilter MeshFilter
        {
            get { return _meshFilter != null ? _meshFilter : (_meshFilter = GetComponent<MeshFilter>()); }
        }

        public Collider Collider
        {
            get { return _collider != null ? _collider : (_collider = GetComponent<Collider>()); }
        }

        /// <summary>
        /// Takes only the id, where the SDK's UnityTile.Initialize also takes the map and a scale.
        /// </summary>
        internal void Initialize(UnwrappedTileId tileId)
        {
            UnwrappedTileId = tileId;
            Rect = Conversions.TileBounds(tileId);
            gameObject.name = tileId.ToString();
            gameObject.SetActive(true);
        }

        public void AddTile(RasterTile tile)
        {
            _tiles.Add(tile);
        }

        /// <summary>
        /// Takes a finished texture, where the SDK's SetRasterData takes the image bytes and builds
        /// the texture itself.
        /// </summary>
        public void SetRasterData(Texture2D texture)
        {
            _rasterData = texture;
            if (MeshRenderer != null)
            {
                MeshRenderer.material.mainTexture = texture;
            }
            RasterDataState = TilePropertyState.Loaded;
        }

        // Cancels pending downloads and drops the tile's image, so the tile can be reused.
        public void Recycle()
        {
            foreach (var tile in _tiles)
            {
                tile.Cancel();
            }
            _tiles.Clear();
            if (_rasterData != null)
            {
                if (MeshRenderer != null)
                {
                    MeshRenderer.material.mainTexture = null;
                }
                Destroy(_rasterData);
                _rasterData = null;
            }
        }
    }
}
