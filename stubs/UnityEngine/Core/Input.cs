// Stand-in for the Unity engine: touches, mouse and keys, fed by the start.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    /// <summary>
    /// Only Escape is defined; Unity's KeyCode lists every key, with Escape also 27.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27 }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static partial class Input
    {
        static Touch[] nextTouches = new Touch[0], frameTouches = new Touch[0];
        static readonly bool[] mouse = new bool[3], mousePrev = new bool[3], mouseFrame = new bool[3];
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysPrev = new HashSet<KeyCode>(), keysFrame = new HashSet<KeyCode>();
        static Vector3 nextMouse, frameMouse;

        // Feeding (by the start): touches for the next frame only; mouse and keys hold until changed.
        public static void SetTouches(params Touch[] touches) { nextTouches = touches ?? new Touch[0]; }
        public static void SetMouse(Vector3 position, bool left, bool right = false, bool middle = false)
        {
            nextMouse = position;
            mouse[0] = left;
            mouse[1] = right;
            mouse[2] = middle;
        }
        public static void PressKey(KeyCode key) { keys.Add(key); }
        public static void ReleaseKey(KeyCode key) { keys.Remove(key); }

        internal static void BeginFrame()
        {
            frameTouches = nextTouches;
            nextTouches = new Touch[0];
            frameMouse = nextMouse;
            mouse.CopyTo(mouseFrame, 0);
            keysFrame.Clear();
            keysFrame.UnionWith(keys);
        }
        internal static void EndFrame()
        {
            mouseFrame.CopyTo(mousePrev, 0);
            keysPrev.Clear();
            keysPrev.UnionWith(keysFrame);
        }

        public static int touchCount { get { return frameTouches.Length; } }
        public static Touch GetTouch(int index) { return frameTouches[index]; }
        public static Touch[] touches { get { return (Touch[])frameTouches.Clone(); } }
        public static Vector3 mousePosition { get { return frameMouse; } }
        public static bool GetMouseButton(int button) { return mouseFrame[button]; }
        public static bool GetMouseButtonDown(int button) { return mouseFrame[button] && !mousePrev[button]; }
        public static bool GetMouseButtonUp(int button) { return !mouseFrame[button] && mousePrev[button]; }
        public static bool GetKey(KeyCode key) { return keysFrame.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysFrame.Contains(key) && !keysPrev.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !keysFrame.Contains(key) && keysPrev.Contains(key); }
    }
}
