/*
 * Loads raster map imagery for each registered tile and sets it as the tile's raster texture,
 * spreading the work over frames. OnRegistered starts a coroutine that makes sure the tile has a
 * MeshRenderer, marks the tile Loading, and waits on a per-frame budget before requesting the
 * raster tile from the file source. When the data arrives, a second coroutine waits on its own
 * per-frame budget, decodes the bytes into a texture and passes it to SetTileTexture. Both budgets
 * are factory fields shared by every tile. Unregistering sets the tile's state to None, which the
 * pending steps check so they drop stale work.
 */
using System;
using Mapbox.Unity.MeshGeneration.Data;
using Mapbox.Unity.MeshGeneration.Enums;
using Mapbox.Unity.Utilities;
using UnityEngine.Networking;
using UnityEngine;
using System.Collections.Generic;
namespace Shearing
{
    [CreateAssetMenu(menuName = "Mapbox/Factories/Base MapImage Factory")]
    public class BaseMapImageFactory : Mapbox.Unity.MeshGeneration.Factories.AbstractTileFactory
    {
        /// <summary>
        /// Passed as the map id to every raster tile request this factory makes.
        /// </summary>
        [SerializeField]
        private string _activeMapId = "mapbox://styles/example-user/example-style-id";

        /// <summary>
        /// Assigned only when this factory adds the MeshRenderer itself; an existing renderer keeps
        /// its own material.
        /// </summary>
        [SerializeField]
        private Material _tileMaterial;

        [SerializeField, Range(.1f, 10)]
        private float _mapLight = 1.0f;

        /// <summary>
        /// Requests started since the budget last reset; once it reaches maxFrameReadDataCount,
        /// lastReadDataFrameCount records that frame so later tiles wait for a new frame.
        /// </summary>
        private int currentFrameReadDataCount = 0;
        private const int maxFrameReadDataCount = 2;
        private int lastReadDataFrameCount;

        /// <summary>
        /// Same budget scheme as the read counters, applied to image decoding in LoadImagePerFrame.
        /// </summary>
        private int currentFrameLoadTextureCount = 0;
        private const int maxFrameLoadTextureCount = 2;
        private int lastLoadTextureFrameCount;

        /// <summary>
        /// Tiles unregistered since the last call to Resources.UnloadUnusedAssets.
        /// </summary>
        private int UnusedTextureCount = 0;
        private const int maxUnusedTextureCount = 300;

        internal override void OnInitialized()
        {
            
        }

        internal override void OnRegistered(UnityTile tile)
        {
            Runnable.Run(SetTileRender(tile));
        }

        private System.Collections.IEnumerator SetTileRender(UnityTile tile)
        {
            if (tile.MeshRenderer == null)
            {
                tile.gameObject.AddComponent<MeshRenderer>();
                tile.MeshRenderer.material = this._tileMaterial;
            }
            tile.RasterDataState = TilePropertyState.Loading;
            // With a limit of 2, two tiles registered in frame 10 raise the count to 2 and stamp
            // frame 10, so a third tile in frame 10 yields. In frame 11 the stamp no longer
            // matches, the count resets to 0 and the third tile proceeds.
            while (this.currentFrameReadDataCount >= maxFrameReadDataCount)
            {
                if (this.lastReadDataFrameCount != Time.frameCount)
                {
                    this.currentFrameReadDataCount = 0;
                    break;
                }
                else
                {
                    yield return null;
                }
            }
            // OnUnregistered may have set the state to None while this coroutine waited; stopping
            // here issues no request for a recycled tile.
            if (tile.RasterDataState == TilePropertyState.None)
            {
                yield break;
            }
            this.currentFrameReadDataCount++;
            // The frame is stamped only when the budget fills, so the wait loop compares against
            // the frame in which the limit was reached.
            if (this.currentFrameReadDataCount == maxFrameReadDataCount)
            {
                this.lastReadDataFrameCount = Time.frameCount;
            }

            // Progress rises before the asynchronous load and falls in the callback. Every path
            // through LoadTileTexture and LoadImagePerFrame calls that callback, so the count
            // stays balanced.
            Progress++;
            LoadTileTexture(tile, this._activeMapId, (tex) => {
                SetTileTexture(tile, tex);
                Progress--;
            });

            yield return null;
        }

        private void SetTileTexture(UnityTile tile, Texture2D activeMapTexture)
        {
            // A null texture means the request failed or was incomplete; None means the tile was
            // unregistered while loading, so nothing is applied to a recycled tile.
            if (activeMapTexture == null || tile.RasterDataState == TilePropertyState.None)
            {
                return;
            }

            tile.SetRasterData(activeMapTexture);
        }

        private void LoadTileTexture(UnityTile tile, string mapId, Action<Texture2D> onResult)
        {
            var rasterTile = new global::Mapbox.Map.RasterTile();
            tile.AddTile(rasterTile);
            // The lambda runs when the request reports back; its three exits are error, incomplete
            // data, or a decode scheduled through LoadImagePerFrame.
            rasterTile.Initialize(_fileSource, tile.CanonicalTileId, mapId, () =>
            {
                if (rasterTile.HasError)
                {
                    tile.RasterDataState = TilePropertyState.Error;
                    onResult(null);
                    return;
                }

                //是不是地图正在加载
                if (!rasterTile.IsCompleted)
                {
                    onResult(null);
                    return;
                }

                // Created empty because Texture2D.LoadImage resizes the texture to the decoded
                // image; Clamp stops edge texels from wrapping across tile borders.
                Texture2D targetTexture = new Texture2D(0, 0, TextureFormat.RGBA32, false);
                targetTexture.wrapMode = TextureWrapMode.Clamp;
                Runnable.Run(LoadImagePerFrame(tile, targetTexture, rasterTile.Data, () => {
                    onResult(targetTexture);
                }));
            });
        }

        private System.Collections.IEnumerator LoadImagePerFrame(UnityTile tile,Texture2D targetTex, byte[] imageData,Action onResult)
        {
            while(this.currentFrameLoadTextureCount >= maxFrameLoadTextureCount)
            {
                if(this.lastLoadTextureFrameCount != Time.frameCount)
                {
                    this.currentFrameLoadTextureCount = 0;
                    break;
                }
                else
                {
                    yield return null;
                }       
            }

            // Still calls onResult so Progress is decremented. The undecoded texture it passes is
            // then rejected by SetTileTexture, because the state is None.
            if (tile.RasterDataState == TilePropertyState.None)
            {
                onResult();
                yield break;
            }

            this.currentFrameLoadTextureCount++;
            if(this.currentFrameLoadTextureCount == maxFrameLoadTextureCount)
            {
                this.lastLoadTextureFrameCount = Time.frameCount;
            }
            targetTex.LoadImage(imageData);
            onResult();
            yield return null;
        }

        internal override void OnUnregistered(UnityTile tile)
        {
            tile.RasterDataState = TilePropertyState.None;
            tile.Recycle();

            // Every 300 unregistrations, unused assets are unloaded and the counter restarts at
            // zero.
            if(++UnusedTextureCount >= maxUnusedTextureCount)
            {
                Resources.UnloadUnusedAssets();
                UnusedTextureCount = 0;
            }
        }
    }
}
