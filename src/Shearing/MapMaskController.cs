/*
 * Runs a full-screen post effect on the camera this component sits on, showing a window around a
 * point given in meters. Initial supplies the map system and finds the camera, and ResetMapMask
 * sets the window. Each frame, Unity's OnRenderImage projects the window center to the screen and
 * passes the center, aspect and sizes to a mask material.
 */
using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// 地图遮罩控制器
    ///     负责通过控制地图摄像机的遮罩效果，控制可视化区域
    /// </summary>
    public class MapMaskController : MonoBehaviour
    {
        /// <summary>
        /// 地图摄像机
        /// </summary>
        private Camera mapCamera;
        /// <summary>
        /// 地图系统
        /// </summary>
        private MyMapSystem mapSystem;
        /// <summary>
        /// 可视化区域的中心米制单位（东西为x轴，南北为y轴）
        /// </summary>
        private Vector2 visibleAreaCenterMeter;
        /// <summary>
        /// 可视化区域的半径米制单位
        /// </summary>
        private float visibleRadiusMeter;
        /// <summary>
        /// 用于地图遮罩的材质
        /// </summary>
        private Material material;
        /// <summary>
        /// 圆和矩形之间的缩放关系
        /// </summary>
        const float rectCircleFactor = 1.38f;

        #region 初始化

        /// <summary>
        /// 初始化地图遮罩控制器
        /// </summary>
        public void Initial(MyMapSystem mapSystem)
        {
            this.mapSystem = mapSystem;
            mapCamera = GetComponent<Camera>();
            if (mapCamera == null)
            {
                Debug.LogError("错误！！MapMaskController类必须挂载在摄像机上！！");
            }
        }
        /// <summary>
        /// 重设地图遮罩的可视化区域
        /// </summary>
        public void ResetMapMask(Vector2 visibleAreaCenterMeter, float visibleRadiusMeter)
        {
            this.visibleAreaCenterMeter = visibleAreaCenterMeter;
            this.visibleRadiusMeter = visibleRadiusMeter;
        }

        #endregion

        /// <summary>
        /// 后处理实现遮罩效果
        /// </summary>
        private void OnRenderImage(RenderTexture source, RenderTexture dest)
        {
            // With no map system or a radius under 0.001, the frame is copied unchanged, so a zero
            // radius turns the mask off.
            if (mapSystem == null || visibleRadiusMeter < 0.001f)
            {
                Graphics.Blit(source, dest);
                return;
            }

            if (material == null)
            {
                // The material is loaded from Resources on first use and kept. If the load fails,
                // the frame is copied unchanged and the load is retried on the next frame.
                material = Resources.Load<Material>("Materials/MapMaskMaterial");
                if (material == null)
                {
                    Debug.LogError("错误！！无法加载地图遮掩材质");
                    Graphics.Blit(source, dest);
                    return;
                }
            }

            // Meters relative to the map center, times the world scale, give world x and z on the
            // ground plane.
            Vector2 pos = (visibleAreaCenterMeter - mapSystem.CenterMercator.toVector2()) * mapSystem.WorldRelativeScale;
            Vector3 posXY = mapCamera.WorldToScreenPoint(new Vector3(pos.x, 0, pos.y));

            // A perspective camera at height h sees a ground height of 2·h·tan(fov/2), which the
            // world scale turns back into meters. For example, h 100, fov 60 and scale 0.5 give
            // about 231 meters.
            float mapLogicHeight = mapCamera.transform.position.y * 2 * Mathf.Tan(Mathf.Deg2Rad * mapCamera.fieldOfView / 2) / mapSystem.WorldRelativeScale;

            material.SetFloat("_CenterX", posXY.x / Screen.width);
            material.SetFloat("_CenterY", posXY.y / Screen.height);
            material.SetFloat("_Aspect", mapCamera.aspect);
            // Sizes are passed as fractions of the visible height, and the circle radius is 1.38
            // times the rectangle half-width.
            material.SetFloat("_RectHalfWidth", visibleRadiusMeter / mapLogicHeight);
            material.SetFloat("_CircleRadius", visibleRadiusMeter / mapLogicHeight * rectCircleFactor);

            Graphics.Blit(source, dest, material);
        }
    }
}
