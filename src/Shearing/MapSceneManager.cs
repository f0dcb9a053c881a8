/*
 * Coordinates the map scene by building three subsystems (input, map and UI) and forwarding to the
 * map subsystem the requests to move the camera, mask the visible area and bound the camera. Sizes
 * for these requests are derived from the player's level or the own pasture's level and converted
 * from zone counts to Mercator metres. Initial, Update and Release walk the subsystems in list
 * order, with Release going in reverse. A lock counter decides whether the input subsystem lets
 * the camera move. A dictionary of listeners keyed by Methodcodes gives other code a simple
 * publish/subscribe channel, and the first call to each focus method also loads the nearby
 * pastures once.
 */
using Mapbox.Unity.Map;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using SimpleJson;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// Lifecycle calls reach the subsystems only through GameSystemList, so a subsystem not added
    /// in the constructor is never initialised, updated or released.
    /// </summary>
    public class MapSceneManager : IGameSystem
    {
        private InputSystem inputSystem;
        private MyMapSystem myMapSystem;
        private MapSceneUISystem mapSceneUISystem;
        /// <summary>
        /// Insertion order matters: Initial and Update run input, then map, then UI, and Release
        /// runs the reverse.
        /// </summary>
        private List<IMapSceneSystem> GameSystemList = new List<IMapSceneSystem>();

        public bool Lock = true;

        /// <summary>
        /// 地图锁定次数
        /// </summary>
        private int lockCount;

        /// <summary>
        /// 加载附近牧场时
        /// </summary>
        private bool firstLoadMyPosition = true;
        /// <summary>
        /// 加载我的牧场
        /// </summary>
        private bool firstLoadMyPasture = true;

        /// <summary>
        /// 事件字典
        /// </summary>
        private Dictionary<Methodcodes, List<Action<object>>> listeners = new Dictionary<Methodcodes, List<Action<object>>>();

        /// <summary>
        /// Overwritten with a fresh set from the pasture manager on every UpdateMyPastureInfo call;
        /// nothing else in this class reads it.
        /// </summary>
        private HashSet<PastureController> AllPastureController;

        public MapSceneManager() : base()
        {
            // Each subsystem receives this manager, so it can call back into the locking, event
            // and map-moving methods below.
            inputSystem = new InputSystem(this);
            myMapSystem = new MyMapSystem(this);
            mapSceneUISystem = new MapSceneUISystem(this);

            GameSystemList.Add(inputSystem);
            GameSystemList.Add(myMapSystem);
            GameSystemList.Add(mapSceneUISystem);
        }

        public override void Initial()
        {
            for (int i = 0; i < GameSystemList.Count; i++)
            {
                GameSystemList[i].Initial();
            }

            // Runs after every subsystem's Initial, so it reaches the map visualizer and loading
            // panel as they stand once initialisation is done.
            myMapSystem._mapVisualizer.OnMapVisualizerStateChanged += mapSceneUISystem.mapSceneMainUI.FindChild<UI_LoadingPanel>().LoadMapCallback;

            AudioManager.PlayBg("bgm_pasture");
        }

        public override void Update()
        {
            for (int i = 0; i < GameSystemList.Count; i++)
            {
                GameSystemList[i].Update();
            }
        }

        public override void Release()
        {
            // Releasing in reverse mirrors construction: UI first, then map, then input.
            for (int i = GameSystemList.Count - 1; i >= 0; i--)
            {
                GameSystemList[i].Release();
            }
        }

        /// <summary>
        /// 移动地图并显示指定中心位置（左下角位置为0.5倍显示自己可视范围的一半，中心位置为0）
        /// </summary>
        /// <param name="lonlat">经纬度</param>
        /// <param name="visibleVerticalZoneCount">可视标志物半径竖直方向所占的区域范围的区域数(1 ZonecCount = Mathf.Max(X, Y)) </param>
        public void MoveMap(Vector2 lonlat, float visibleVerticalZoneCount = 0)
        {
            // Converts a zone count to Mercator metres, e.g. 1.1 zones becomes 1.1 ×
            // ZoneMercatorMeter(); the default 0 passes 0.
            myMapSystem.MoveMap(lonlat, visibleVerticalZoneCount * Constant.ZoneMercatorMeter());
        }

        /// <summary>
        /// 带移动过程移动地图并显示指定中心位置（左下角位置为0.5倍显示自己可视范围的一半，中心位置为0）
        /// </summary>
        /// <param name="lonlat">经纬度</param>
        /// <param name="visibleVerticalZoneCount">可视标志物半径竖直方向所占的区域范围的区域数(1 ZonecCount = Mathf.Max(X, Y)) </param>
        public void MoveMapWithAnimation(Vector2 lonlat, float visibleVerticalZoneCount = 0, Action onResult = null)
        {
            myMapSystem.MoveMapWithAnimation(lonlat, visibleVerticalZoneCount * Constant.ZoneMercatorMeter(), onResult);
        }

        public void MoveMapCamera(Vector3 moveOffset)
        {
            myMapSystem.MoveMapCamera(moveOffset);
        }

        /// <summary>
        /// 设置地图可视范围
        /// </summary>
        private void SetMapVisibleArea(Vector2 lonlat,float visibleRadiusInZoneCount)
        {
            // lonlat keeps longitude in x, so its components are swapped into a latitude-first
            // Vector2d before conversion to Mercator metres; the radius in zones is scaled to
            // metres as in MoveMap.
            myMapSystem.ResetMapMask(Conversions.LatLonToMeters(lonlat.toVector2dyx()).toVector2(), visibleRadiusInZoneCount*Constant.ZoneMercatorMeter());
        }

        /// <summary>
        /// 切换地图焦点到敌方牧场中心位置
        /// </summary>
        public void ChangeMapToEnemyPositionPos(Pasture pasture, Action onResult = null, float horizontalMapBoundaryFactor = 4f, float verticalMapBoundaryFactor = 2.5f,
            float maxVerticalVisibleFactor = 2, float minVerticalVisibleZoneCount = 3)
        {
            // In this method the camera boundaries and the check on the minimum zone count are
            // scaled by the player's level radius.
            var playerRadius = Constant.PlayerVisibleRadius(GameInfo.Instance().PlayerLevel);
            // When the level's visible diameter is smaller than the minimum vertical zone count,
            // the minimum drops to 1, as in ChangeMapToMyPosition.
            if (playerRadius * 2 < minVerticalVisibleZoneCount) minVerticalVisibleZoneCount = 1f;
            // The camera boundary and the enemy pasture are applied only in the completion
            // callback, after the animated move to a 1.1-zone view ends.
            MoveMapWithAnimation(pasture.Gps, 1.1f, () =>
            {
                // Example with playerRadius 2: horizontal bound 8 zones, vertical bound 5, maximum
                // vertical view 2 × 2 × 2 = 8, minimum 3 since 4 ≥ 3; with radius 1 the diameter 2
                // is below 3, so the minimum becomes 1.
                myMapSystem.SetMapCameraBoundaryInZoneCount(pasture.Gps, horizontalMapBoundaryFactor * playerRadius, verticalMapBoundaryFactor * playerRadius, minVerticalVisibleZoneCount, maxVerticalVisibleFactor * playerRadius * 2, playerRadius);
                myMapSystem.AddEnemyPasture(pasture);

                if (onResult != null)
                    onResult();
            });
        }

        /// <summary>
        /// 切换地图焦点到敌方牧场中心位置
        /// </summary>
        public void ChangeMapToEnemyPositionPas(Pasture pasture, Action onResult = null, float horizontalMapBoundaryFactor = 4f, float verticalMapBoundaryFactor = 2.5f,
            float maxVerticalVisibleFactor = 1.5f, float minVerticalVisibleZoneCount = 3)
        {
            // Despite the variable name, the radius comes from the own pasture's level, not the
            // player's level. Unlike the Pos variant, the minimum zone count is not lowered for
            // small radii.
            var playerRadius = Constant.PastureVisibleRadius(GameInfo.Instance().myPasture.Lv);
            MoveMapWithAnimation(pasture.Gps, 1.1f, () =>
            {
                myMapSystem.SetMapCameraBoundaryInZoneCount(pasture.Gps, horizontalMapBoundaryFactor * playerRadius, verticalMapBoundaryFactor * playerRadius, minVerticalVisibleZoneCount, maxVerticalVisibleFactor * playerRadius * 2, playerRadius);
                myMapSystem.AddEnemyPasture(pasture);

                if (onResult != null)
                    onResult();
            });
        }

        /// <summary>
        /// 切换地图焦点到自己位置
        /// </summary>
        public void ChangeMapToMyPosition(Action onResult = null, float horizontalMapBoundaryFactor = 4f, float verticalMapBoundaryFactor = 2.5f,
            float maxVerticalVisibleFactor = 2, float minVerticalVisibleZoneCount = 3)
        {
            var playerRadius = Constant.PlayerVisibleRadius(GameInfo.Instance().PlayerLevel);
            // Keeps the minimum vertical view from exceeding the visible diameter, e.g. radius 1
            // gives diameter 2 < 3, so the minimum drops to 1.
            if (playerRadius * 2 < minVerticalVisibleZoneCount) minVerticalVisibleZoneCount = 1f;
            MoveMapWithAnimation(GPSSystem.Instance().Location, 1.1f, () =>
            {
                // The GPS location is read again when the callback runs, so the mask and bounds
                // follow the position at the end of the animation rather than at the start.
                SetMapVisibleArea(GPSSystem.Instance().Location, playerRadius);
                myMapSystem.SetMapCameraBoundaryInZoneCount(GPSSystem.Instance().Location, horizontalMapBoundaryFactor * playerRadius, verticalMapBoundaryFactor * playerRadius, minVerticalVisibleZoneCount, maxVerticalVisibleFactor * playerRadius * 2, playerRadius);

                if (onResult != null)
                    onResult();
            });

            // Pastures around the player are loaded only on the first call, and right away rather
            // than after the animation; later calls only move and re-bound the camera.
            if (firstLoadMyPosition)
            {
                firstLoadMyPosition = false;
                myMapSystem.LoadPastures(GPSSystem.Instance().Location, horizontalMapBoundaryFactor * playerRadius, verticalMapBoundaryFactor * playerRadius, playerRadius);
            }
        }

        /// <summary>
        /// 刷新我当前位置的牧场
        /// </summary>
        public void RefreshPasturesNearMyPosition()
        {
            var r = Constant.PlayerVisibleRadius(GameInfo.Instance().PlayerLevel);
            // The same radius is passed for both extents, unlike LoadPastures, which gets the
            // radius scaled by the horizontal and vertical boundary factors.
            myMapSystem.RefreshPastures(GPSSystem.Instance().Location, r, r);
        }

        /// <summary>
        /// 切换地图焦点到自己牧场位置
        /// </summary>
        public void ChangeMapToMyPasture(Action onResult = null, float horizontalMapBoundaryFactor = 4f, float verticalMapBoundaryFactor = 2.5f,
            float maxVerticalVisibleFactor = 1.5f, float minVerticalVisibleZoneCount = 3)
        {
            var pastureRadius = Constant.PastureVisibleRadius(GameInfo.Instance().myPasture.Lv);
            // Same flow as ChangeMapToMyPosition, but centred on the stored pasture GPS and sized
            // by pasture level, with no lowering of the minimum zone count.
            MoveMapWithAnimation(GameInfo.Instance().myPasture.Gps,1.1f,()=> 
            {
                SetMapVisibleArea(GameInfo.Instance().myPasture.Gps, pastureRadius);
                myMapSystem.SetMapCameraBoundaryInZoneCount(GameInfo.Instance().myPasture.Gps, horizontalMapBoundaryFactor * pastureRadius, verticalMapBoundaryFactor * pastureRadius, minVerticalVisibleZoneCount, maxVerticalVisibleFactor * pastureRadius * 2, pastureRadius);

                if (onResult != null)
                    onResult();
            });

            // Has its own first-load flag, so loading around the pasture still happens once even
            // if pastures were already loaded around the player.
            if (firstLoadMyPasture)
            {
                firstLoadMyPasture = false;
                myMapSystem.LoadPastures(GameInfo.Instance().myPasture.Gps, horizontalMapBoundaryFactor * pastureRadius, verticalMapBoundaryFactor * pastureRadius, pastureRadius);
            }
        }

        /// <summary>
        /// Applies the pasture mask and bounds immediately, without moving the camera; onResult
        /// runs synchronously before the method returns.
        /// </summary>
        public void SetVisibleArea_MyPasture(Action onResult = null, float horizontalMapBoundaryFactor = 4, float verticalMapBoundaryFactor = 2.5f,
 float maxVerticalVisibleFactor = 1.5f, float minVerticalVisibleZoneCount = 3)
        {
            var pastureRadius = Constant.PastureVisibleRadius(GameInfo.Instance().myPasture.Lv);
            SetMapVisibleArea(GameInfo.Instance().myPasture.Gps, pastureRadius);
            myMapSystem.SetMapCameraBoundaryInZoneCount(GameInfo.Instance().myPasture.Gps, horizontalMapBoundaryFactor * pastureRadius, verticalMapBoundaryFactor * pastureRadius, minVerticalVisibleZoneCount, maxVerticalVisibleFactor * pastureRadius * 2, pastureRadius);

            if (onResult != null)
                onResult();
        }

        /// <summary>
        /// Position counterpart of SetVisibleArea_MyPasture, including the minimum-zone adjustment
        /// used by the other player-radius methods.
        /// </summary>
        public void SetVisibleArea_MyPosition(Action onResult = null, float horizontalMapBoundaryFactor = 4, float verticalMapBoundaryFactor = 2.5f,
float maxVerticalVisibleFactor = 2, float minVerticalVisibleZoneCount = 3)
        {
            var playerRadius = Constant.PlayerVisibleRadius(GameInfo.Instance().PlayerLevel);
            if (playerRadius * 2 < minVerticalVisibleZoneCount) minVerticalVisibleZoneCount = 1f;
            SetMapVisibleArea(GPSSystem.Instance().Location, playerRadius);
            myMapSystem.SetMapCameraBoundaryInZoneCount(GPSSystem.Instance().Location, horizontalMapBoundaryFactor * playerRadius, verticalMapBoundaryFactor * playerRadius, minVerticalVisibleZoneCount, maxVerticalVisibleFactor * playerRadius * 2, playerRadius);

            if (onResult != null)
                onResult();
        }

        /// <summary>
        /// 使自己牧场迁移
        /// </summary>
        public void MovePasture(Action<int> onResult)
        {
            // Random offsets of up to ±0.001 degrees per axis; the same values are sent to the
            // server and added locally, so both sides place the pasture at the same spot.
            var randomX = UnityEngine.Random.Range(-0.001f, 0.001f);
            var randomY = UnityEngine.Random.Range(-0.001f, 0.001f);

            MessageManager.Instance().SendMessage(MessageType.MOVE_PASTURE, (code, list) =>
             {
                 if (code == 200)
                 {
                     // The new pasture position is the current GPS location plus the offsets, not
                     // the old pasture position.
                     var pos = GPSSystem.Instance().Location + new Vector2(randomX, randomY);
                     GameInfo.Instance().myPasture.Gps = new Vector2(pos.x, pos.y);
                     // Wool is taken from the "count" field of the response's first entry;
                     // Convert.ToInt32 throws if that text is not an integer.
                     GameInfo.Instance().Wool = Convert.ToInt32(list[0]["count"].ToString());
                     myMapSystem.MovePasture(GameInfo.Instance().myPasture);
                 }

                 // onResult runs for every response code, so callers must check for 200
                 // themselves.
                 onResult(code);
             }, GameInfo.Instance().myPasture.Id.ToString(), randomX.ToString(CultureInfo.InvariantCulture), randomY.ToString(CultureInfo.InvariantCulture));

        }

        /// <summary>
        /// 经纬度转换到世界坐标
        /// </summary>
        /// <param name="gps"></param>
        /// <returns></returns>
        public Vector3 LonlatToWorldPos(Vector2d gps)
        {
            // The conversion uses the map system's current centre and world scale, so results
            // change whenever the map recentres.
            var res = Conversions.GeoToWorldPosition(gps, myMapSystem.CenterMercator, myMapSystem.WorldRelativeScale).toVector2();
            // The 2D result's y becomes world z, and y is 0, placing the point on the ground
            // plane.
            return new Vector3(res.x, 0, res.y);
        }

        public Vector3 LonlatToScreenPos(Vector2d gps)
        {
            // Projects through Camera.main, so the result depends on the camera's current position
            // and zoom.
            return Camera.main.WorldToScreenPoint(LonlatToWorldPos(gps));
        }

        /// <summary>
        /// 锁定地图
        /// </summary>
        public void LockMap()
        {
            // Locks nest: two LockMap calls need two UnlockMap calls before the camera can move
            // again.
            lockCount++;
            CalculateLockCount();
        }

        /// <summary>
        /// 解锁地图
        /// </summary>
        public void UnlockMap()
        {
            lockCount--;
            CalculateLockCount();
        }

        /// <summary>
        /// 计算地图是否锁定
        /// </summary>
        private void CalculateLockCount()
        {
            // Extra unlocks clamp the count at 0, so a single later LockMap still locks the map.
            if (lockCount < 0)
                lockCount = 0;

            if (lockCount == 0)
            {
                inputSystem.CanCameraMove = true;
            }
            else
            {
                inputSystem.CanCameraMove = false;
            }
        }

        /// <summary>
        /// 等待下次鼠标左键单击
        /// </summary>
        /// <param name="onResult">被点击对象</param>
        public void WaitForNextClick(Action<GameObject> onResult)
        {
            inputSystem.WaitForNextClick(onResult);
        }
        /// <summary>
        /// 等待下次指定条件鼠标左键单击
        /// </summary>
        /// <param name="condition">指定条件</param>
        /// <param name="onResult">被点击对象</param>
        public void WaitForSpecialClick(Func<GameObject, bool> condition, Action<GameObject> onResult)
        {
            inputSystem.WaitForSpecialClick(condition, onResult);
        }

        /// <summary>
        /// 分发数据
        /// </summary>
        /// <param name="code">方法代号</param>
        /// <param name="obj">数据</param>
        public void DispatchEvent(Methodcodes code, object obj)
        {
            // Handlers run in registration order. A handler that adds or removes a listener for
            // the same code during dispatch changes the list inside the foreach, which throws
            // InvalidOperationException.
            if (listeners != null && listeners.ContainsKey(code))
            {
                foreach (var item in listeners[code])
                {
                    item(obj);
                }
            }
        }

        /// <summary>
        /// 增加监听
        /// </summary>
        /// <param name="code">方法代号</param>
        /// <param name="actionEvent">事件</param>
        public void AddEventListener(Methodcodes code, Action<object> actionEvent)
        {
            // Duplicates are not filtered, so a handler added twice runs twice per dispatch.
            if (!listeners.ContainsKey(code))
            {
                List<Action<object>> events = new List<Action<object>>();
                events.Add(actionEvent);
                listeners.Add(code, events);
            }
            else
            {
                listeners[code].Add(actionEvent);
            }
        }

        /// <summary>
        /// 去除监听
        /// </summary>
        /// <param name="code">方法代号</param>
        /// <param name="actionEvent">事件</param>
        public void RemoveEventListener(Methodcodes code, Action<object> actionEvent)
        {
            if (listeners.ContainsKey(code))
            {
                // List.Remove drops only the first matching entry, and an emptied list stays in
                // the dictionary, which dispatch handles as zero handlers.
                if (listeners[code].Contains(actionEvent))
                    listeners[code].Remove(actionEvent);
            }
        }

        public void UpdateMyPastureInfo(int id)
        {
            AllPastureController = myMapSystem._mapPastureManager.GetAllPastureController();
            foreach (var item in AllPastureController)
            {
                // Every controller whose pasture has this id receives the durability values of
                // GameInfo's own pasture, whichever pasture the id names.
                if (item.pasture.Id == id)
                {
                    item.pasture.Durability = GameInfo.Instance().myPasture.Durability;
                    item.pasture.CityWall.Durability = GameInfo.Instance().myPasture.CityWall.Durability;
                    // Called after both durability fields are copied, so the refresh sees the
                    // pasture and wall values together.
                    item.UpdateInfo();
                }
            }
        }

        public PastureController GetPastureController(string name)
        {
            // Returns the first controller whose pasture nickname matches, or null when none does;
            // duplicate nicknames return whichever comes first in the set's enumeration.
            return myMapSystem._mapPastureManager.GetAllPastureController().Where(p => p.pasture.NickName == name).FirstOrDefault();
        }
    }

}
