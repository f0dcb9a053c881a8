/*
 * Runs the map scene: the center position, zoom, world scale, tile provider, visualizer, camera
 * controllers and pasture manager. Initial wires up the components and waits for GPS; on READY,
 * Initialize derives the Mercator center and the scale that fits one tile onto a 100-unit square,
 * then sets up the visualizer, tile provider and camera controller and raises OnInitialized. Zoom
 * steps rerun Initialize at a neighbouring zoom and double or halve the camera position, so height
 * times 2^(16 − zoom) stays constant. Lon/lat targets pass through Web Mercator meters relative to
 * CenterMercator, then through WorldRelativeScale, to reach local map units.
 */
using Mapbox.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using Mapbox.Unity.Map;
using UnityEngine;
using UnityEngine.Events;
using Mapbox.Unity;
using Mapbox.Unity.MeshGeneration.Data;
using Mapbox.Unity.Utilities;
using Mapbox.Map;
using Mapbox.Unity.MeshGeneration.Factories;
using Mapbox.Unity.Utilities.DataContainers;
using UnityEngine.Serialization;
using System.Collections;
using DG.Tweening;


namespace Shearing
{
    public class MyMapSystem : IMapSceneSystem, IMap
    {
        /// <summary>
        /// Current tile zoom; together with the camera height it defines the logic distance used by
        /// the camera helpers.
        /// </summary>
        private int _zoom;
        public event Action OnInitialized = () => { };
        private Transform _root;

        private MapboxAccess _fileSource;
        protected Vector2d _centerLatitudeLongitude;
        protected Vector2d _centerMercator;
        /// <summary>
        /// Unity units per Mercator meter at the current zoom; recomputed on each Initialize.
        /// </summary>
        protected float _worldRelativeScale;
        public MyMapVisualizer _mapVisualizer;

        private MyTileProvider _tileProvider = new MyTileProvider();
        private PreviousMapImageController _mapImageController = new PreviousMapImageController();
        private const float _unityTileSize = 100;
        /// <summary>
        /// Becomes true after the first Initialize; it gates tile updates and zoom stepping and
        /// limits ChangeMapToMyPosition to the first run.
        /// </summary>
        private bool initialized = false;
        private Camera _mapCamera;
        private MapMaskController _mapMaskController;
        private MapCameraController _mapCameraController = new MapCameraController();

        public MyMapSystem(MapSceneManager mapSceneManager) : base(mapSceneManager) { }

        public Vector2d CenterLatitudeLongitude { get { return _centerLatitudeLongitude; } }
        public Vector2d CenterMercator { get { return _centerMercator; } }
        public float WorldRelativeScale { get { return _worldRelativeScale; } }
        public int Zoom { get { return _zoom; } }
        public Transform Root { get { return _root; } }
        public AbstractMapVisualizer MapVisualizer { get { return _mapVisualizer; } }
        public float UnityTileSize { get { return _unityTileSize; } }


        public void SetCenterMercator(Vector2d centerMercator)
        {
            _centerMercator = centerMercator;
        }

        public void SetCenterLatitudeLongitude(Vector2d centerLatitudeLongitude)
        {
            _centerLatitudeLongitude = centerLatitudeLongitude;
        }

        public void SetZoom(int zoom)
        {
            _zoom = zoom;
        }

        /// <summary>
        /// The order matters here: the mask and image controllers need the camera and root, and the
        /// pasture manager must exist before the visualizer's Init receives it. Tile events are
        /// subscribed before the GPS callback can trigger Initialize. If GPS never reports READY,
        /// Initialize never runs, and Update only ticks the pasture manager.
        /// </summary>
        public override void Initial()
        {
            _fileSource = MapboxAccess.Instance;
            _zoom = 15;
            _root = GameObject.Find("MapTerrain").transform;
            _mapCamera = Camera.main;
            _mapVisualizer = Resources.Load<MyMapVisualizer>("MapBoxElements/My Map Visualizer");
            _mapMaskController = _mapCamera.gameObject.AddComponent<MapMaskController>();
            _mapMaskController.Initial(this);
            _mapImageController.Initial(_mapCamera, Root);

            this._mapPastureManager = new MapPastureManager(this,this._mapSceneManager);
            this._mapPastureManager.Initial();

            _mapVisualizer.Init(this._mapPastureManager);

            _tileProvider.OnTileAdded += TileProvider_OnTileAdded;
            _tileProvider.OnTileRemoved += TileProvider_OnTileRemoved;

            GPSSystem.Instance().WaitForGPS((state) => {
                if (state == GPSState.READY)
                {
                    Initialize(GPSSystem.Instance().Location.toVector2dyx(), _zoom);
                }
            });
        }

        /// <summary>
        /// Any zoom-15 tile spans about 1223 Mercator meters (40075016.686 / 2^15), so the scale is
        /// 100 / 1223 ≈ 0.0818 units per meter. Each zoom step up doubles it.
        /// </summary>
        private void Initialize(Vector2d latLon, int zoom)
        {
            _centerLatitudeLongitude = latLon;
            _zoom = zoom; 

            var referenceTileRect = Conversions.TileBounds(TileCover.CoordinateToTileId(_centerLatitudeLongitude, _zoom));
            _centerMercator = Conversions.LatLonToMeters(_centerLatitudeLongitude);
            _worldRelativeScale = (float)(_unityTileSize / referenceTileRect.Size.x);
            // One uniform scale on MapTerrain applies the factor to everything under it.
            _root.localScale = new Vector3(_worldRelativeScale, _worldRelativeScale, _worldRelativeScale);

            // The static manager is set before the visualizer and tile provider initialize,
            // because PastureFactory calls it whenever a tile registers or updates.
            PastureFactory.SetPastureManager(this._mapPastureManager);

            _mapVisualizer.Initialize(this, _fileSource);
            _tileProvider.Initialize(this);
            _mapCameraController.Initial(this, _mapCamera);
            // Later calls come from zoom steps and camera moves, which must keep the current view
            // rather than jumping back to the player.
            if (!initialized)
            {
                _mapSceneManager.ChangeMapToMyPosition(null, 4f, 2.5f, 2f, 3f);
            }
            initialized = true;

            SendInitialized();
        }

        /// <summary>
        /// Tiles update only after a GPS-driven Initialize; the pasture manager updates every frame
        /// regardless.
        /// </summary>
        public override void Update()
        {
            if (initialized)
            {
                _tileProvider.Update();
            }

            _mapPastureManager.Update();
        }
        /// <summary>
        /// Each part is released only if present; the camera background is reset to black, and the
        /// DebrisParent object under MapTerrain is hidden.
        /// </summary>
        public override void Release()
        {
            if (_tileProvider != null)
            {
                _tileProvider.OnTileAdded -= TileProvider_OnTileAdded;
                _tileProvider.OnTileRemoved -= TileProvider_OnTileRemoved;
            }

            if (_mapVisualizer != null)
            {
                _mapVisualizer.Destroy();
            }

            if (this._mapPastureManager != null)
            {
                this._mapPastureManager.Release();
            }

            if (this._mapCameraController != null)
            {
                this._mapCameraController.Release();
            }

            if (this._mapImageController != null)
            {
                this._mapImageController.Release();
            }

            _mapCamera.backgroundColor = Color.black;
            GameObject.Find("MapTerrain").transform.Find("DebrisParent").gameObject.SetActive(false);
        }

        public void ResetMapMask(Vector2 centerMeter, float visibleRadiusMeter)
        {
            _mapMaskController.ResetMapMask(centerMeter, visibleRadiusMeter);
        }

        public Vector3 GetScreenCenterWorldPos()
        {
            // Always returns the world origin.
            return Vector3.zero;
        }

        /// <summary>
        /// Every manual camera move is followed by a check for a zoom step.
        /// </summary>
        public void MoveMapCamera(Vector3 moveOffset)
        {
            this._mapCameraController.MoveMapCamera(moveOffset);
            
            CheckMapCameraDistance();
        }

        /// <summary>
        /// For example, at height 149 and zoom 15, the map rebuilds at zoom 16 and the position
        /// doubles, giving height 297.999. The doubled x and z match the doubled scale, and 149 × 2
        /// = 298 × 1 keeps the logic distance. Subtracting 0.001 keeps the height below 300, so the
        /// camera does not zoom straight back out.
        /// </summary>
        private void CheckMapCameraDistance()
        {
            if (!initialized)
            {
                return;
            }

            if (Zoom < maxZoom)
            {
                if (_mapCamera.transform.position.y < minCameraDistance)
                {
                    this._mapImageController.ResetPreviousMapImage();
                    Initialize(_centerLatitudeLongitude, Zoom + 1);

                    _mapCamera.transform.position = _mapCamera.transform.position * 2 - new Vector3(0, 0.001f, 0f);
                    // Returning here skips the zoom-out test in the same call.
                    return;
                }
                
            }
            if (Zoom > 0)
            {
                if (_mapCamera.transform.position.y > 300)
                {
                    this._mapImageController.ResetPreviousMapImage();
                    Initialize(_centerLatitudeLongitude, Zoom - 1);

                    // At height 301, halving gives 150.501; the added 0.001 keeps it above 150, so
                    // the camera does not zoom straight back in.
                    _mapCamera.transform.position = _mapCamera.transform.position / 2 + new Vector3(0, 0.001f, 0f);
                }
            }
        }

        /// <summary>
        /// A near-zero verticalVisibleMeters pans only and keeps the height. Otherwise, for a 60°
        /// field of view and 1223 m visible: a zoom-16 tile spans about 611.5 m, so 1223 m is 200
        /// units, and the distance is 100 / tan 30° ≈ 173.2. Because that is at most 300, the
        /// result is zoom 16 at height 173.2. Initialize runs before the pan offset is computed, so
        /// the offset uses the new scale.
        /// </summary>
        public void SetMapCameraPos(Vector2 lonlat, float verticalVisibleMeters)
        {
            if (verticalVisibleMeters < 0.0001f)
            {
                Vector2d posMercator = Conversions.LatLonToMeters(lonlat.toVector2dyx());
                Vector2d movePos = (posMercator - CenterMercator) * WorldRelativeScale;
                this._mapCameraController.SetPos(new Vector3((float)movePos.x, _mapCamera.transform.position.y, (float)movePos.y));
            }
            else
            {
                float mapVerticalVisibleInTileMeters = verticalVisibleMeters * _unityTileSize / (float)Conversions.TileBounds(TileCover.CoordinateToTileId(_centerLatitudeLongitude, maxZoom)).Size.x;
                float distanceToCenter = mapVerticalVisibleInTileMeters / 2 / Mathf.Tan(Mathf.Deg2Rad * _mapCamera.fieldOfView / 2);
                CameraDistance cameraDistance = LogicDistanceToCameraDistance(distanceToCenter);

                Initialize(_centerLatitudeLongitude, cameraDistance.zoom);

                Vector2d posMercator = Conversions.LatLonToMeters(lonlat.toVector2dyx());
                Vector2d movePos = (posMercator - CenterMercator) * WorldRelativeScale;
                this._mapCameraController.SetPos(new Vector3((float)movePos.x, cameraDistance.distance, (float)movePos.y));
            }
        }
        /// <summary>
        /// Same conversion as SetMapCameraPos, but the camera controller's boundary is cleared
        /// before moving.
        /// </summary>
        public void MoveMap(Vector2 lonlat, float verticalVisibleMeters)
        {
            this._mapCameraController.ClearBoundary();
            if (verticalVisibleMeters < 0.0001f)
            {
                Vector2d posMercator = Conversions.LatLonToMeters(lonlat.toVector2dyx());
                Vector2d movePos = (posMercator - CenterMercator) * WorldRelativeScale;
                this._mapCameraController.SetPos(new Vector3((float)movePos.x, _mapCamera.transform.position.y, (float)movePos.y));
            }
            else
            {
                float mapVerticalVisibleInTileMeters = verticalVisibleMeters * _unityTileSize / (float)Conversions.TileBounds(TileCover.CoordinateToTileId(_centerLatitudeLongitude, maxZoom)).Size.x;
                float distanceToCenter = mapVerticalVisibleInTileMeters / 2 / Mathf.Tan(Mathf.Deg2Rad * _mapCamera.fieldOfView / 2);
                CameraDistance cameraDistance = LogicDistanceToCameraDistance(distanceToCenter);

                Initialize(_centerLatitudeLongitude, cameraDistance.zoom);

                Vector2d posMercator = Conversions.LatLonToMeters(lonlat.toVector2dyx());
                Vector2d movePos = (posMercator - CenterMercator) * WorldRelativeScale;
                this._mapCameraController.SetPos(new Vector3((float)movePos.x, cameraDistance.distance, (float)movePos.y));
            }
        }

        /// <summary>
        /// When the distance is zero, MoveMapToTarget skips its vertical phase; only the zoomed
        /// case clears the boundary.
        /// </summary>
        public void MoveMapWithAnimation(Vector2 lonlat, float verticalVisibleMeters,Action onResult)
        {
            if(verticalVisibleMeters < 0.0001f)
            {
                TaskHelper.StartCoroutine(MoveMapToTarget(lonlat, 0f,onResult));
            }
            else
            {
                float mapVerticalVisibleInTileMeters = verticalVisibleMeters * _unityTileSize / (float)Conversions.TileBounds(TileCover.CoordinateToTileId(_centerLatitudeLongitude, maxZoom)).Size.x;
                float distanceToCenter = mapVerticalVisibleInTileMeters / 2 / Mathf.Tan(Mathf.Deg2Rad * _mapCamera.fieldOfView / 2);
                this._mapCameraController.ClearBoundary();
                TaskHelper.StartCoroutine(MoveMapToTarget(lonlat, distanceToCenter,onResult));
            }
        }

        /// <summary>
        /// The horizontal move is timed to take maxHorizontalMoveSeconds (0.8 s) but is never
        /// slower than 150 units/s. For a 40-unit offset, the speed would be 50, so it is raised to
        /// 150 and the move takes about 0.27 s. The loop runs while the dot product shows the
        /// camera still short of the line through the target perpendicular to the path. The camera
        /// is then snapped onto the target, keeping its height.
        /// </summary>
        IEnumerator MoveMapToTarget(Vector2 targetLonlat, float targetCameraLogicDistance, Action onResult)
        {
            Vector2 targetPos = ((Conversions.LatLonToMeters(targetLonlat.toVector2dyx()) - CenterMercator) * WorldRelativeScale).toVector2();

            Vector2 sourcePos = _mapCamera.transform.position.ToVector2xz();
            Vector2 moveOffset = targetPos - sourcePos;

            Vector2 moveSpeed = moveOffset / maxHorizontalMoveSeconds;
            if(moveSpeed.magnitude < minHorizontalMoveSpeed)
            {
                // 距离太近 会卡的很久
                moveSpeed = moveSpeed.normalized * minHorizontalMoveSpeed;
            }

            yield return null;
            while (Vector2.Dot(_mapCamera.transform.position.ToVector2xz() - targetPos, -moveOffset)>0 && moveOffset != Vector2.zero)
            {
                _mapCamera.transform.position += moveSpeed.ToVector3xz() * Time.deltaTime;
                yield return null;
            }
            _mapCamera.transform.position = targetPos.ToVector3xz() + new Vector3(0, _mapCamera.transform.position.y, 0);

            // The vertical phase works in logic distance, so a zoom step inside MoveMapCamera does
            // not break the motion. The sign of the speed is kept when it is raised to the minimum
            // of 100.
            if (targetCameraLogicDistance>0.0001f)
            {
                float originCameraLogicDistance = CameraDistanceToLogicDistance(new CameraDistance(_zoom, _mapCamera.transform.position.y));
                float cameraLogicSpeed = (targetCameraLogicDistance - originCameraLogicDistance) / maxVerticalMoveSeconds;
                if (Mathf.Abs(cameraLogicSpeed) < minVerticalMoveSpeed)
                {
                    cameraLogicSpeed = minVerticalMoveSpeed * cameraLogicSpeed / Mathf.Abs(cameraLogicSpeed);
                }

                yield return null;
                // The product stays positive while the camera is on the same side of the target as
                // where it started; _zoom is read again each frame because MoveMapCamera may
                // change it.
                while ((targetCameraLogicDistance - CameraDistanceToLogicDistance(new CameraDistance(_zoom, _mapCamera.transform.position.y))) * (targetCameraLogicDistance - originCameraLogicDistance) > 0)
                {
                    // Logic speed is converted to current-zoom units by dividing by 2^(16 − Zoom)
                    // and passed as the z of the move offset.
                    MoveMapCamera(new Vector3(0, 0, (-cameraLogicSpeed / Mathf.Pow(2, maxZoom - Zoom)) * Time.deltaTime));

                    yield return null;
                }
                // The final step removes any overshoot or shortfall left by the last frame.
                float verticalOffset = (targetCameraLogicDistance - CameraDistanceToLogicDistance(new CameraDistance(_zoom, _mapCamera.transform.position.y))) / Mathf.Pow(2, maxZoom - Zoom);
                MoveMapCamera(new Vector3(0, 0, -verticalOffset));
            }

            onResult?.Invoke();
        }
        /// <summary>
        /// Both half extents are Radius zones converted to meters; the visible range limits are
        /// zone counts converted the same way.
        /// </summary>
        public void SetMapCameraBoundaryInZoneCount(Vector2 centerLonlat, float halfBoundaryWidthInZoneCount, float halfBoundaryHeightZoneCount, float minVerticalVisibleZoneCount, float maxVerticalVisibleZoneCount,float Radius)
        {
            float zoneMeters = Constant.ZoneMercatorMeter();

            this.SetMapCameraBoundaryInMeter(centerLonlat, Radius * zoneMeters, Radius * zoneMeters, minVerticalVisibleZoneCount * zoneMeters, maxVerticalVisibleZoneCount * zoneMeters);
        }

        /// <summary>
        /// The boundary is a box in Mercator meters around the center, plus the vertical visible
        /// range.
        /// </summary>
        public void SetMapCameraBoundaryInMeter(Vector2 centerLonlat, float halfBoundaryWidthInMeter, float halfBoundaryHeightInMeter, float minVerticalVisibleMeters, float maxVerticalVisibleMeters)
        {
            Vector2 centerPos = Conversions.LatLonToMeters(centerLonlat.toVector2dyx()).toVector2();

            this._mapCameraController.SetBoundary(centerPos.x - halfBoundaryWidthInMeter, centerPos.x + halfBoundaryWidthInMeter, centerPos.y - halfBoundaryHeightInMeter, centerPos.y + halfBoundaryHeightInMeter, minVerticalVisibleMeters, maxVerticalVisibleMeters);
        }

        #region Pasture API

        public void AddEnemyPasture(Pasture pasture)
        {
            this._mapPastureManager.TryAddEnemyPasture(pasture, new Action(this._mapVisualizer.UpdateAllTile));
        }
        public void MovePasture(Pasture pasture)
        {
            this._mapPastureManager.ReplaceMyPasture(pasture, new Action(this._mapVisualizer.UpdateAllTile));
        }
        /// <summary>
        /// Two queries are issued. The first covers a square Radius zones wide around the center,
        /// using the ally threshold. The second covers the half-width by half-height rectangle,
        /// using the enemy thresholds, and refreshes all tiles when it finishes. For PlayerLevel
        /// 10, the enemy threshold is 10 × 2 + 30 = 50 and the ally threshold is 10 / 3 + 10 = 13
        /// (integer division). Coordinates are formatted with the invariant culture so the decimal
        /// separator is always a dot.
        /// </summary>
        public void LoadPastures(Vector2 centerLonlat, float halfWidthZoneCount, float halfHeightZoneCount, float Radius)
        {
            Vector2 centerPos = Conversions.LatLonToMeters(centerLonlat.toVector2dyx()).toVector2();

            float zoneMeters = Constant.ZoneMercatorMeter();
            float leftPosX = centerPos.x - halfWidthZoneCount * zoneMeters;
            float rightPosX = centerPos.x + halfWidthZoneCount * zoneMeters;
            float topPosY = centerPos.y + halfHeightZoneCount * zoneMeters;
            float bottomPosY = centerPos.y - halfHeightZoneCount * zoneMeters;

            Vector2 bottomLeftLonlat = Conversions.MetersToLatLon(new Vector2d(leftPosX, bottomPosY)).toVector2yx();
            Vector2 upRightLonlat = Conversions.MetersToLatLon(new Vector2d(rightPosX, topPosY)).toVector2yx();

            int showEnemyPastureLevelDifference = GameInfo.Instance().PlayerLevel*2 + 30;
            int showEnemyPastureFarLevelDifference = GameInfo.Instance().PlayerLevel * 2 + 30;
            int showAllyPastureLevelDifference = GameInfo.Instance().PlayerLevel / 3 + 10;

            float visibleLeftPosX = centerPos.x - Radius  * zoneMeters;
            float visibleRightPosX = centerPos.x + Radius * zoneMeters;
            float visibleTopPosY = centerPos.y + Radius * zoneMeters;
            float visibleBottomPosY = centerPos.y - Radius * zoneMeters;


            Vector2 visibleBottomLeftLonlat = Conversions.MetersToLatLon(new Vector2d(visibleLeftPosX, visibleBottomPosY)).toVector2yx();
            Vector2 visibleUpRightLonlat = Conversions.MetersToLatLon(new Vector2d(visibleRightPosX, visibleTopPosY)).toVector2yx();
            this._mapPastureManager.LoadPasturesInVisibleRange(visibleUpRightLonlat.x.ToString(CultureInfo.InvariantCulture), visibleBottomLeftLonlat.x.ToString(CultureInfo.InvariantCulture), visibleUpRightLonlat.y.ToString(CultureInfo.InvariantCulture), visibleBottomLeftLonlat.y.ToString(CultureInfo.InvariantCulture), showAllyPastureLevelDifference, showAllyPastureLevelDifference);

            this._mapPastureManager.LoadPasturesInRange( upRightLonlat.x.ToString(CultureInfo.InvariantCulture), bottomLeftLonlat.x.ToString(CultureInfo.InvariantCulture), upRightLonlat.y.ToString(CultureInfo.InvariantCulture), bottomLeftLonlat.y.ToString(CultureInfo.InvariantCulture), showEnemyPastureLevelDifference, showEnemyPastureFarLevelDifference, new Action(this._mapVisualizer.UpdateAllTile));
        }

        /// <summary>
        /// Uses the same rectangle and enemy thresholds as LoadPastures, without the visible-range
        /// query.
        /// </summary>
        public void RefreshPastures(Vector2 centerLonlat, float halfWidthZoneCount, float halfHeightZoneCount)
        {
            Vector2 centerPos = Conversions.LatLonToMeters(centerLonlat.toVector2dyx()).toVector2();

            float zoneMeters = Constant.ZoneMercatorMeter();
            float leftPosX = centerPos.x - halfWidthZoneCount * zoneMeters;
            float rightPosX = centerPos.x + halfWidthZoneCount * zoneMeters;
            float topPosY = centerPos.y + halfHeightZoneCount * zoneMeters;
            float bottomPosY = centerPos.y - halfHeightZoneCount * zoneMeters;

            Vector2 bottomLeftLonlat = Conversions.MetersToLatLon(new Vector2d(leftPosX, bottomPosY)).toVector2yx();
            Vector2 upRightLonlat = Conversions.MetersToLatLon(new Vector2d(rightPosX, topPosY)).toVector2yx();

            int showEnemyPastureLevelDifference = GameInfo.Instance().PlayerLevel * 2 + 30;
            int showEnemyPastureFarLevelDifference = GameInfo.Instance().PlayerLevel * 2 + 30;

            this._mapPastureManager.RefreshPasturesInRange(upRightLonlat.x.ToString(CultureInfo.InvariantCulture), bottomLeftLonlat.x.ToString(CultureInfo.InvariantCulture), upRightLonlat.y.ToString(CultureInfo.InvariantCulture), bottomLeftLonlat.y.ToString(CultureInfo.InvariantCulture), showEnemyPastureLevelDifference, showEnemyPastureFarLevelDifference, new Action(this._mapVisualizer.UpdateAllTile));
        }

        #endregion

        #region Tile

        /// <summary>
        /// Tiles the provider adds or removes are loaded into or disposed by the visualizer.
        /// </summary>
        private void TileProvider_OnTileAdded(UnwrappedTileId tileId)
        {
            _mapVisualizer.LoadTile(tileId);
        }

        private void TileProvider_OnTileRemoved(UnwrappedTileId tileId)
        {
            _mapVisualizer.DisposeTile(tileId);
        }

        #endregion

        #region Event

        private void SendInitialized()
        {
            OnInitialized.Invoke();
        }

        #endregion

        #region Pasture

        /// <summary>
        /// Zoom 16 is also the reference zoom for logic distance.
        /// </summary>
        public const int maxZoom = 16;
        public MapPastureManager _mapPastureManager;
        #endregion

        #region Camera

        /// <summary>
        /// 150 and the hard-coded 300 are one zoom step apart (300 = 2 × 150), which keeps the
        /// camera height within that band.
        /// </summary>
        public const float minCameraDistance = 150;
        const float maxHorizontalMoveSeconds = 0.8f;
        const float minHorizontalMoveSpeed = 150;
        const float maxVerticalMoveSeconds = 0.8f;
        const float minVerticalMoveSpeed = 100;

        private struct CameraDistance
        {
            public int zoom;
            public float distance;
            public CameraDistance(int zoom,float distance)
            {
                this.zoom = zoom;
                this.distance = distance;
            }
        }
        /// <summary>
        /// Converts a height at a given zoom to the equivalent height at zoom 16; for example,
        /// height 200 at zoom 14 is 800.
        /// </summary>
        private static float CameraDistanceToLogicDistance(CameraDistance cameraDistance)
        {
            return cameraDistance.distance * Mathf.Pow(2, maxZoom - cameraDistance.zoom);
        }
        /// <summary>
        /// Halves the distance until it is at most 300, lowering the zoom each time: 800 becomes
        /// 400 at zoom 15, then 200 at zoom 14. Inputs of 300 or less stay at zoom 16 unchanged.
        /// </summary>
        private static CameraDistance LogicDistanceToCameraDistance(float logicDistance)
        {
            int zoom = maxZoom;
            while (logicDistance > 300)
            {
                zoom--;
                logicDistance /= 2;
            }

            return new CameraDistance(zoom, logicDistance);
        }
        #endregion

    }
}
