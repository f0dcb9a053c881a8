// Stand-in for the Unity engine: the immediate-mode GUI (OnGUI is never called; a label drawn by a host's call is logged).
namespace UnityEngine
{
    public partial class GUIStyle
    {
        public int fontSize { get; set; }
    }

    public sealed partial class GUILayoutOption { }

    public static partial class GUILayout
    {
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Debug.Log("GUILayout.Label " + text); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(); }
    }
}
