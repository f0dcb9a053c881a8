/*
 * Captures the current map tiles into a texture and shows that texture on a flat plane under the
 * map, so an earlier map image can stay visible while another replaces it. Initial builds a
 * disabled orthographic camera under the map camera, a temporary render texture and a quad sized
 * to that camera's view. ResetPreviousMapImage moves the quad under the camera and renders once
 * into the texture. Release destroys the objects and returns the texture.
 */
using UnityEngine;

namespace Shearing
{
    /// <summary>
    /// 上一张地图图像控制器
    ///     在地图发生切换时用于保存前次地图的图像，以便进行淡入淡出效果
    /// </summary>
    public class PreviousMapImageController
    {
        /// <summary>
        /// 用于截图的地图摄像机(挂载在当前地图摄像机上)
        /// </summary>
        private Camera previousMapCamera;
        /// <summary>
        /// 用于显示前一张地图的平面
        /// </summary>
        private GameObject previousMapImagePlane;
        /// <summary>
        /// 用于存储上一张地图的渲染纹理
        /// </summary>
        private RenderTexture renderTexture;
        /// <summary>
        /// 上一张截图平面的尺寸
        /// </summary>
        private const float previousMapImageSize = 800f;
        /// <summary>
        /// 渲染纹理的横纵比
        /// </summary>
        private float aspect;

        #region 初始化和释放

        /// <summary>
        /// 初始化上一张地图图像控制器
        /// </summary>
        public void Initial(Camera mapCamera, Transform mapRoot)
        {
            //生成地图摄像机
            var go = new GameObject("PreviousMapCamera");
            // Parenting with worldPositionStays false and a zero local position puts the capture
            // camera exactly on the map camera, so it follows it and shares its rotation.
            go.transform.SetParent(mapCamera.transform, false);
            go.transform.localPosition = Vector3.zero;
            previousMapCamera = go.AddComponent<Camera>();
            // Only objects on the Tile layer are captured.
            previousMapCamera.cullingMask = LayerMask.GetMask("Tile");
            previousMapCamera.clearFlags = CameraClearFlags.Depth;
            previousMapCamera.orthographic = true;
            // Orthographic size is half the view height, so the capture covers 800 units high and
            // 800 times the aspect wide, the same size as the quad from CreateBaseMesh.
            previousMapCamera.orthographicSize = previousMapImageSize / 2f;
            previousMapCamera.aspect = mapCamera.aspect;
            previousMapCamera.allowHDR = false;
            previousMapCamera.allowMSAA = false;
            previousMapCamera.useOcclusionCulling = false;
            // While disabled, the camera draws only when Render is called on it.
            previousMapCamera.enabled = false;
            //生成RenderTexture
            renderTexture = RenderTexture.GetTemporary(new RenderTextureDescriptor(2048, 2048, RenderTextureFormat.ARGB32));
            previousMapCamera.targetTexture = renderTexture;
            //生成上张地图的平面
            previousMapImagePlane = new GameObject("PreviousMapImagePlane");
            previousMapImagePlane.transform.SetParent(mapRoot);
            // Placed 10 units below the map root so it lies under the live tiles.
            previousMapImagePlane.transform.localPosition = new Vector3(0, -10, 0);
            previousMapImagePlane.AddComponent<MeshFilter>().mesh = CreateBaseMesh(mapCamera.aspect);
            Material mat = new Material(Shader.Find("Custom/BaseTextureShader"));
            if (mat == null)
            {
                Debug.LogError("错误!!，无法创建指定的材质");
                return;
            }
            // Queue 1999 draws it just before the default opaque geometry queue of 2000.
            mat.renderQueue = 1999;
            mat.mainTexture = renderTexture;
            previousMapImagePlane.AddComponent<MeshRenderer>().material = mat;
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Release()
        {
            if (previousMapCamera != null)
            {
                GameObject.Destroy(previousMapCamera.gameObject);
            }
            if (previousMapImagePlane != null)
            {
                GameObject.Destroy(previousMapImagePlane);
            }
            RenderTexture.ReleaseTemporary(renderTexture);
        }

        #endregion

        #region 保存地图截图

        /// <summary>
        /// 重置上一张地图的图片
        /// </summary>
        public void ResetPreviousMapImage()
        {
            Vector3 scale = previousMapImagePlane.transform.parent.lossyScale;
            // Dividing by the parent's lossy scale keeps the quad at 800 units in world space
            // whatever the map root's scale is, and the y scale of 0 flattens it.
            previousMapImagePlane.transform.localScale = new Vector3(1 / scale.x, 0, 1 / scale.z);
            // The quad is centered under the capture camera at world height -10, matching the view
            // about to be captured, so the image lines up with the tiles it shows.
            previousMapImagePlane.transform.position = new Vector3(previousMapCamera.transform.position.x, -10, previousMapCamera.transform.position.z);
            // One manual render overwrites the texture with the tiles as they are now.
            previousMapCamera.Render();
        }

        private Mesh CreateBaseMesh(float aspect)
        {
            Mesh mesh = new Mesh();
            Vector3[] vertices = new Vector3[4];
            // Vertices span ±aspect·400 in x and ±400 in z. Indices 0 to 3 run left-bottom,
            // right-bottom, left-top, right-top to match the UVs below.
            vertices[0] = new Vector3(-aspect * previousMapImageSize / 2f, 0, -previousMapImageSize / 2f);
            vertices[1] = new Vector3(aspect * previousMapImageSize / 2f, 0, -previousMapImageSize / 2f);
            vertices[2] = new Vector3(-aspect * previousMapImageSize / 2f, 0, previousMapImageSize / 2f);
            vertices[3] = new Vector3(aspect * previousMapImageSize / 2f, 0, previousMapImageSize / 2f);
            Vector3[] normals = new Vector3[4];
            normals[0] = normals[1] = normals[2] = normals[3] = Vector3.up;
            Vector2[] uv = new Vector2[4];
            uv[0] = new Vector2(0, 0);
            uv[1] = new Vector2(1, 0);
            uv[2] = new Vector2(0, 1);
            uv[3] = new Vector2(1, 1);
            int[] triangles = new int[6]
            {
                0,2,3,
                0,3,1
            };
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();

            return mesh;
        }

        #endregion

    }
}
