/*
 * Places map tiles in the world, and on request re-runs every tile factory over the active tiles
 * before asking the pasture manager to show debris. Init must supply the pasture manager before
 * the delayed step of UpdateAllTile runs.
 */
using Mapbox.Map;
using Mapbox.Unity;
using Mapbox.Unity.Map;
using Mapbox.Unity.MeshGeneration.Data;
using Mapbox.Unity.Utilities;
using UnityEngine;

namespace Shearing
{
    [CreateAssetMenu(menuName = "Mapbox/MapVisualizer/MyMapVisualizer")]
    public class MyMapVisualizer : AbstractMapVisualizer
    {
        /// <summary>
        /// 地图牧场管理器（牧场显示和战斗相关内容）
        /// </summary>
        private MapPastureManager mapPastureManager;

        /// <summary>
        /// Places the tile.
        /// </summary>
        /// <param name="tileId">Tile id.</param>
        /// <param name="tile">Tile.</param>
        /// <param name="map">Map.</param>
        protected override void PlaceTile(UnwrappedTileId tileId, UnityTile tile, IMapReadable map)
        {
            var tileSize = map.UnityTileSize;
            // Meters per pixel at latitude 0 for the current zoom, times 256 pixels, gives the
            // tile width in meters. Dividing by UnityTileSize makes a tile mesh of that size span
            // that width.
            var scale = Conversions.GetTileScaleInMeters(0f, _map.Zoom) * 256f / tileSize;

            var newScale = new Vector3(scale, scale, scale);

            var rect = tile.Rect;
            // The tile sits at its Mercator center minus the map center, in meters and without
            // WorldRelativeScale, on the y = 0 plane.
            var centerWorld = new Vector3((float)(rect.Center.x - map.CenterMercator.x),
                0f, (float)(rect.Center.y - map.CenterMercator.y));
            tile.transform.localPosition = centerWorld;
            tile.transform.localScale = newScale;
        }

        /// <summary>
        /// 初始化MyMap可视化器
        /// </summary>
        public void Init(MapPastureManager mapPastureManager)
        {
            this.mapPastureManager = mapPastureManager;
        }
        /// <summary>
        /// 更新所有已激活的地图块
        /// </summary>
        public void UpdateAllTile()
        {
            foreach (var item in _activeTiles.Values)
            {
                foreach (var factory in Factories)
                {
                    factory.UpdateTile(item);
                }
            }
            // The debris check runs afterwards in a coroutine started through TaskHelper.
            TaskHelper.StartCoroutine(Delay());

        }

        System.Collections.IEnumerator Delay()
        {
            // Checks every frame until a PastureParent object exists and has children. Debris is
            // then requested only when DebrisParent exists and is still empty.
            yield return new WaitUntil(() => GameObject.Find("PastureParent") != null && GameObject.Find("PastureParent").transform.childCount > 0);
            if (GameObject.Find("DebrisParent") != null && GameObject.Find("DebrisParent").transform.childCount == 0)
            {
                mapPastureManager.RequestDisplayDebris();
            }
        }

    }
}
