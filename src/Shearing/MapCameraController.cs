/*
 * Moves a map camera and, once a boundary has been set, pulls it back inside a box whose allowed
 * ground rectangle narrows as the camera rises. Initial must run first, because SetPos,
 * SetBoundary and MoveMapCamera check for the camera or map system it stores. SetBoundary turns
 * meter ranges into a nested CameraBoundary in scaled map coordinates. Each MoveMapCamera call
 * then translates the camera and clamps it through that boundary, while ClearBoundary drops the
 * boundary so moves go unclamped. SetPos writes the position directly and does no clamping.
 */
using UnityEngine;
using Mapbox.Unity.Map;

namespace Shearing
{
    /// <summary>
    /// 地图摄像机的操作控制器
    ///     其职责：
    ///         地图摄像机的位置、边界设置等
    /// </summary>
    public class MapCameraController
    {
        /// <summary>
        /// 地图摄像机的相关信息
        /// </summary>
        private Camera _mapCamera;
        /// <summary>
        /// Passed to CameraBoundary as the map whose center, world scale and zoom define the
        /// limits.
        /// </summary>
        private MyMapSystem _myMapSystem;
        /// <summary>
        /// 摄像机的可移动边界
        /// </summary>
        private CameraBoundary boundary = null;

        #region 初始化及释放
        /// <summary>
        /// 初始化摄像机控制器
        /// </summary>
        /// <param name="myMapSystem">映射地图系统</param>
        /// <param name="mapCamera">地图摄像机对象</param>
        public void Initial(MyMapSystem myMapSystem, Camera mapCamera)
        {
            _mapCamera = mapCamera;
            _myMapSystem = myMapSystem;
        }
        /// <summary>
        /// 设置地图位置，确保发生在初始之后
        /// </summary>
        public void SetPos(Vector3 pos)
        {
            if (_mapCamera == null)
            {
                Debug.LogError("错误！！MapCameraController没有初始化时不应该设置其位置！");
                return;
            }
            // The position is written as given, and no boundary clamp runs until the next
            // MoveMapCamera.
            _mapCamera.transform.position = pos;
        }
        /// <summary>
        /// 设置地图摄像机的边界同时进行强限制
        /// </summary>
        /// <param name="minMeterX">X轴最小米值</param>
        /// <param name="maxMeterX">X轴最大米值</param>
        /// <param name="minMeterY">Y轴最小米值</param>
        /// <param name="maxMeterY">Y轴最大米值</param>
        /// <param name="minRealMeter">最近可视距离实际米值</param>
        /// <param name="maxRealMeter">最远可视距离实际米值</param>
        public void SetBoundary(float minMeterX, float maxMeterX, float minMeterY, float maxMeterY, float minRealMeter, float maxRealMeter)
        {
            if (_myMapSystem == null)
            {
                Debug.LogError("错误！MapCameraController没有初始化时不能设置边界");
                return;
            }
            // An inverted range is refused here, before a boundary is built, so the one set before
            // stays.
            if (minMeterX > maxMeterX || minMeterY > maxMeterY || minRealMeter > maxRealMeter)
            {
                Debug.LogError("错误，设置的边界范围参数不合理");
                return;
            }

            // The boundary is built from the map's center, scale and zoom as they are at this
            // call, and it replaces any earlier one.
            boundary = new CameraBoundary(_myMapSystem, _mapCamera, minMeterX, maxMeterX, minMeterY, maxMeterY, minRealMeter, maxRealMeter);
        }
        /// <summary>
        /// 取消摄像机边界限制
        /// </summary>
        public void ClearBoundary()
        {
            boundary = null;
        }
        public void Release()
        {

        }
        #endregion

        /// <summary>
        /// 移动地图摄像机并限定边界
        /// </summary>
        /// <param name="moveOffset">地图移动的偏移值</param>
        public void MoveMapCamera(Vector3 moveOffset)
        {
            if (_mapCamera != null)
            {
                // Translate with no Space argument moves along the camera's own local axes, so the
                // offset follows the camera's rotation. Clamping afterwards means a move past an
                // edge ends on the edge rather than being refused.
                _mapCamera.transform.Translate(moveOffset);
                LimitCamera();
            }
        }

        /// <summary>
        /// Holds a box in map coordinates scaled by 2^(16 - zoom): zoom 16 gives a factor of 1 and
        /// zoom 15 gives 2. The allowed x and z ranges shrink linearly from the full rectangle at
        /// height 0 to its midpoint at the fill heights computed below.
        /// </summary>
        private class CameraBoundary{
            /// <summary>
            /// 地图对象
            /// </summary>
            private IMapReadable _map;
            /// <summary>
            /// 地图摄像机
            /// </summary>
            private Camera _mapCamera;
            /// <summary>
            /// 地图经纬度遮罩区域边界
            /// </summary>
            float logicLeft, logicRight, logicTop, logicBottom;
            float logicHorizontalMaxDistance, logicVerticalMaxDistance, logicMinDistance, logicMaxDistance;
            float left, right, top, bottom, visibleZoneMeter;

            public CameraBoundary(IMapReadable map, Camera mapCamera, float minMeterX, float maxMeterX, float minMeterY, float maxMeterY, float minRealMeter, float maxRealMeter)
            {
                _map = map;
                _mapCamera = mapCamera;

                //计算地图摄像机可活动的边界
                logicLeft = ((minMeterX - (float)map.CenterMercator.x) * map.WorldRelativeScale) * Mathf.Pow(2, 16 - map.Zoom);
                // Each edge uses the formula seen for logicLeft: a meter value minus the map
                // center, times the world scale and the zoom factor. For example, minMeterX 500
                // with center x 400, scale 1 and zoom 15 gives logicLeft (500 - 400) * 1 * 2 =
                // 200.
                logicRight = ((maxMeterX - (float)map.CenterMercator.x) * map.WorldRelativeScale) * Mathf.Pow(2, 16 - map.Zoom);
                logicTop = ((maxMeterY - (float)map.CenterMercator.y) * map.WorldRelativeScale) * Mathf.Pow(2, 16 - map.Zoom);
                logicBottom = ((minMeterY - (float)map.CenterMercator.y) * map.WorldRelativeScale) * Mathf.Pow(2, 16 - map.Zoom);

                //计算可视窗口
                float Length = (logicRight - logicLeft) / 2f * 2f;
                // Only the x span is carried forward here. Length is the full x span, since the /2
                // and *2 cancel, and it becomes the half-height; the half-width is that value
                // times the screen aspect. The y limits passed to SetBoundary therefore do not
                // reach the rectangle. With an x span of 100 on a 1920x1080 screen, the
                // half-height is 100 and the half-width is about 178.
                float width = Length * ((float)Screen.width / Screen.height);
                float middleX = (logicLeft + logicRight) / 2f;
                float middleY = (logicBottom + logicTop) / 2f;
                // The rectangle is re-centered on the midpoint of the original edges and replaces
                // them.
                logicLeft = middleX - width;
                logicRight = middleX + width;
                logicTop = middleY + Length;
                logicBottom = middleY - Length;


                //运算边界的最远距离
                logicHorizontalMaxDistance = (logicRight - logicLeft) * 0.5f / mapCamera.aspect * Mathf.Tan(90f * Mathf.Deg2Rad - 0.5f * mapCamera.fieldOfView * Mathf.Deg2Rad);
                // Tan(90° - fov/2) is the cotangent of half the vertical field of view, so a
                // half-extent times it gives the height at which that extent just fills the view;
                // for a 60° field the factor is about 1.73. The horizontal case divides by the
                // camera aspect first, turning the half-width into the matching half-height.
                logicVerticalMaxDistance = (logicTop - logicBottom) * 0.5f * Mathf.Tan(90f * Mathf.Deg2Rad - 0.5f * mapCamera.fieldOfView * Mathf.Deg2Rad);
                // The upper depth limit is the lowest of the two fill heights and the height at
                // which maxRealMeter would fill the view. The next line derives the lower limit
                // from minRealMeter in the same way.
                logicMaxDistance = Mathf.Min(logicHorizontalMaxDistance, logicVerticalMaxDistance, maxRealMeter * map.WorldRelativeScale * Mathf.Pow(2, 16 - map.Zoom) * 0.5f * Mathf.Tan(90f * Mathf.Deg2Rad - 0.5f * mapCamera.fieldOfView * Mathf.Deg2Rad));
                logicMinDistance = minRealMeter * map.WorldRelativeScale * Mathf.Pow(2, 16 - map.Zoom) * 0.5f * Mathf.Tan(90f * Mathf.Deg2Rad - 0.5f * mapCamera.fieldOfView * Mathf.Deg2Rad);
            }

            /// <summary>
            /// 当前摄像机是否在规定的限制边界内
            /// </summary>
            /// <returns>是否超出边界</returns>
            public bool IsMapCameraOutOfBoundary()
            {
                //计算下摄像机的位置转为全局位置矢量
                Vector3 pos = _mapCamera.transform.position * Mathf.Pow(2, 16 - _map.Zoom);

                //判断深度是否符合限制
                float y = pos.y;
                // pos is the camera position times the zoom factor, so it is in the same units as
                // the limits. Depth is checked first, and an out-of-range depth returns at once.
                if (y < logicMinDistance || y > logicMaxDistance)
                {
                    return true;
                }
                else
                {
                    //横轴是否符合限制
                    float x = pos.x;
                    // Mathf.Lerp clamps its t to 0..1, so at height 0 the x bound is the full
                    // edge, and at logicHorizontalMaxDistance or above it is the midpoint. With
                    // edges -100 and 100 and a fill height of 200, a camera at y 100 gets t 0.5
                    // and must stay within -50..50.
                    if (x < Mathf.Lerp(logicLeft, (logicLeft + logicRight) / 2, y / logicHorizontalMaxDistance) || x > Mathf.Lerp(logicRight, (logicLeft + logicRight) / 2, y / logicHorizontalMaxDistance))
                    {
                        return true;
                    }
                    //纵轴是否符合限制
                    float z = pos.z;
                    // The z axis narrows the same way, using the vertical fill height.
                    if (z < Mathf.Lerp(logicBottom, (logicBottom + logicTop) / 2, y / logicVerticalMaxDistance) || z > Mathf.Lerp(logicTop, (logicTop + logicBottom) / 2, y / logicVerticalMaxDistance))
                    {
                        return true;
                    }
                    return false;
                }
            }
            /// <summary>
            /// 强行限制在设置的边界内
            /// </summary>
            public bool LimitCameraInBoundary()
            {
                //判断是否进入了牧场或家园
                if ((GameInfo.Instance().curPageState == PageState.MY_PASTURE && GameInfo.Instance().myPasture.Lv == 1) )
                {
                    // Depth limits are overwritten on every call from the current page state and
                    // player data, and they replace the constructor's values from then on. Every
                    // branch fixes the minimum at 200. Only MY_POSITION with a player level under
                    // 10 sets the maximum to 200 as well, which locks the height.
                    logicMinDistance = 200f;
                    logicMaxDistance = 600f;
                }
                else if (GameInfo.Instance().curPageState == PageState.MY_POSITION && GameInfo.Instance().PlayerLevel < 10)
                {
                    logicMinDistance = 200f;
                    logicMaxDistance = 200f;
                }
                else
                {
                    logicMinDistance = 200f;
                    logicMaxDistance = 600f;
                }
                //计算下摄像机的位置转为全局位置矢量
                Vector3 pos = _mapCamera.transform.position * Mathf.Pow(2, 16 - _map.Zoom);
                bool isOut = false;
                //判断深度是否符合限制
                float y = pos.y;
                // Depth is clamped first and y is updated along with it, so the x and z bounds
                // below use the corrected height.
                if (y < logicMinDistance)
                {
                    pos.y = logicMinDistance;
                    y = logicMinDistance;
                    isOut = true;
                }
                else if(y>logicMaxDistance)
                {
                    pos.y = logicMaxDistance;
                    y = logicMaxDistance;
                    isOut = true;
                }
                //横轴是否符合限制
                float x = pos.x;
                // An out-of-range x is moved to the nearest narrowed bound, and the two checks
                // mirror each other around the rectangle midpoint.
                if (x < Mathf.Lerp(logicLeft, (logicLeft + logicRight) / 2, y / logicHorizontalMaxDistance))
                {
                    pos.x = Mathf.Lerp(logicLeft, (logicLeft + logicRight) / 2, y / logicHorizontalMaxDistance);
                    isOut = true;
                }
                if (x > Mathf.Lerp(logicRight, (logicLeft + logicRight) / 2, y / logicHorizontalMaxDistance))
                {
                    pos.x = Mathf.Lerp(logicRight, (logicLeft + logicRight) / 2, y / logicHorizontalMaxDistance);
                    isOut = true;
                }
                //纵轴是否符合限制
                float z = pos.z;
                if (z < Mathf.Lerp(logicBottom, (logicBottom + logicTop) / 2, y / logicVerticalMaxDistance))
                {
                    pos.z = Mathf.Lerp(logicBottom, (logicBottom + logicTop) / 2, y / logicVerticalMaxDistance);
                    isOut = true;
                }
                if (z > Mathf.Lerp(logicTop, (logicTop + logicBottom) / 2, y / logicVerticalMaxDistance))
                {
                    pos.z = Mathf.Lerp(logicTop, (logicTop + logicBottom) / 2, y / logicVerticalMaxDistance);
                    isOut = true;
                }
                // Dividing by the same zoom factor turns the clamped position back into world
                // units. The position is written even when no axis was clamped.
                _mapCamera.transform.position = pos / Mathf.Pow(2, 16 - _map.Zoom);
                // True when any axis was clamped.
                return isOut;
            }
        }

        /// <summary>
        /// 强制限制摄像机始终在一个可控区域内
        /// </summary>
        private void LimitCamera()
        {
            if (boundary != null)
            {
                // The returned clamp flag is not used here.
                boundary.LimitCameraInBoundary();
            }
        }
    }
}
