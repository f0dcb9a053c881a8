// Stand-in for the Unity engine: the camera (perspective and orthographic maths) and the screen.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static partial class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    // Nothing is drawn: Render does nothing; each frame the engine calls OnRenderImage on the camera's behaviours.
    public partial class Camera : Behaviour
    {
        float? fixedAspect;
        static Camera mainCamera;

        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public bool orthographic;
        public float orthographicSize = 5;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public bool allowHDR = true, allowMSAA = true, useOcclusionCulling = true;
        public RenderTexture targetTexture;
        // The last image effect's destination (read by the start).
        public RenderTexture image { get; internal set; }

        public float aspect { get => fixedAspect ?? (float)pixelWidth / pixelHeight; set => fixedAspect = value; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // The first active, enabled camera tagged MainCamera; a placeholder one if there is none,
        // looking straight down at the ground (y up), as the map scene's camera does.
        public static Camera main
        {
            get
            {
                if (IsMain(mainCamera))
                {
                    return mainCamera;
                }
                mainCamera = Array.Find(FindObjectsOfType<Camera>(), IsMain);
                if (mainCamera == null)
                {
                    var go = new GameObject("Main Camera");
                    go.tag = "MainCamera";
                    go.transform.rotation = Quaternion.Euler(90, 0, 0);
                    mainCamera = go.AddComponent<Camera>();
                }
                return mainCamera;
            }
        }

        static bool IsMain(Camera c) => c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera";

        public void Render() { }

        float TanHalf => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        // Camera space: x right, y up, z forward (depth).
        Vector3 ToWorld(float vx, float vy, float z)
        {
            float h = orthographic ? orthographicSize : TanHalf * z;
            Vector3 local = new Vector3((2 * vx - 1) * h * aspect, (2 * vy - 1) * h, z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = orthographic ? orthographicSize : TanHalf * l.z;
            return new Vector3(0.5f + l.x / (h * aspect) / 2, 0.5f + l.y / h / 2, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        // From the near plane, away from the camera (along forward when orthographic).
        public Ray ViewportPointToRay(Vector3 v)
        {
            Vector3 start = ToWorld(v.x, v.y, nearClipPlane);
            Vector3 dir = orthographic ? transform.rotation * Vector3.forward : start - transform.position;
            return new Ray(start, dir);
        }

        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(new Vector3(s.x / pixelWidth, s.y / pixelHeight, 0));
    }
}
