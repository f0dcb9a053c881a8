/*
 * Places the player's avatar on the UI canvas over their GPS position on the map. Every frame it
 * waits on GPSSystem and, once GPS is ready, converts the location through MapSceneManager to a
 * screen point and then to a canvas-local point with the UI camera. The avatar is shown only while
 * GameInfo's page state is MY_POSITION. SetHeadImagePos and DoPathMove place it without that
 * check.
 */
using UnityEngine;
using UnityEngine.UI;
using Mapbox.Utils;
using DG.Tweening;

namespace Shearing
{
    /// <summary>
    /// 玩家GPS定位类UI
    /// </summary>
    public class UI_MyGPS : UIBase
    {
        private Image img_myPictrue;
        private Camera _uiCamera;
        private MapSceneManager _mapSceneManager;
        private bool atMyPosition = false;

        public UI_MyGPS(MapSceneManager mapSceneManager)
        {
            _mapSceneManager = mapSceneManager;
        }
        //初始化
        protected override void OnInitial()
        {
            if (this._root == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_MyGPS");
                this._root = GameObject.Instantiate(prefab, UITool.CanvasGo.transform).transform;
            }

            // The camera is found by object name, so this fails in a scene that has no object
            // named UIcamera.
            _uiCamera = GameObject.Find("UIcamera").GetComponent<Camera>();
            //绑定组件
            img_myPictrue = _root.Find("myPictrue").GetComponent<Image>();

            // The root starts hidden; CoordinatesTransform or SetHeadImagePos makes it visible.
            this._root.gameObject.SetActive(false);

            this._root.SetAsFirstSibling();
        }

        //每帧更新
        protected override void OnUpdate()
        {
            UpdateCoordinates();
        }

        //隐藏img
        public void HideImg()
        {
            this._root.gameObject.SetActive(false);
        }

        //设置头像显示
        public void SetHeadImagePos()
        {
            this._root.gameObject.SetActive(true);
            Vector3 gpsPos = this._mapSceneManager.LonlatToScreenPos(GPSSystem.Instance().Location.toVector2dyx());
            Vector2 pos = Vector2.zero;
            // anchoredPosition is set only when the screen point converts into the canvas
            // rectangle; otherwise the avatar keeps its previous position.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(UITool.CanvasGo.transform as RectTransform, gpsPos, _uiCamera, out pos))
            {
                img_myPictrue.GetComponent<RectTransform>().anchoredPosition = pos;
            }
        }

        //不断从GPS更新坐标
        private void UpdateCoordinates()
        {
            // This runs every frame, and the position is applied only when the callback reports
            // READY.
            GPSSystem.Instance().WaitForGPS((state) =>
            {
                if (state == GPSState.READY)
                {
                    CoordinatesTransform(GPSSystem.Instance().Location.toVector2dyx());
                }
            });
        }

        //坐标转屏幕坐标
        private void CoordinatesTransform(Vector2d gps)
        {
            // Any page state other than MY_POSITION hides the root and skips the position update.
            switch (GameInfo.Instance().curPageState)
            {
                case PageState.MY_POSITION:
                    atMyPosition = true;
                    this._root.gameObject.SetActive(true);
                    break;
                default:
                    atMyPosition = false;
                    this._root.gameObject.SetActive(false);
                    return;
            }

            Vector3 gpsPos = this._mapSceneManager.LonlatToScreenPos(gps);
            Vector2 pos = Vector2.zero;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(UITool.CanvasGo.transform as RectTransform, gpsPos, _uiCamera, out pos))
            {
                img_myPictrue.GetComponent<RectTransform>().anchoredPosition = pos;
            }
        }

        //实现路径运动
        public void DoPathMove(Vector3[] path, float time , TweenCallback callBack)
        {
            // Placing the avatar first makes it visible at the current GPS point. It then tweens
            // along the path with linear easing for the given time, and callBack runs when the
            // path ends.
            SetHeadImagePos();
            img_myPictrue.transform.DOPath(path, time, PathType.Linear, PathMode.Full3D)
                .SetEase(Ease.Linear)
                .OnComplete(callBack);
        }
    }
}
