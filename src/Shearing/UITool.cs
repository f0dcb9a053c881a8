/*
 * Helpers that find UI objects by slash-separated paths below a canvas GameObject. The first time
 * the canvas is needed it is looked up by the name "Canvas" and cached in a static field, unless
 * SetCanvas has already put another object in place. FindUIGO and the GetComponent extension
 * resolve paths relative to a parent with Transform.Find and log an error when the parent or the
 * target is missing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Shearing {
    /// <summary>
    /// UI小工具,用于封装对UIGameObject的操作
    /// </summary>
    public static class UITool {
        /// <summary>
        /// 使用UITool前，应该使用setCanvas进行Canvas设置（如果Game中有多个Canvas），否则将使用场景中的第一个Canvas作为UI的根对象
        /// </summary>
        public static GameObject CanvasGo
        {
            get
            {
                if (m_canvasGO == null)
                {
                    // GameObject.Find matches by name and finds only active objects; on failure
                    // null is returned and the lookup is tried again on the next access.
                    m_canvasGO = GameObject.Find("Canvas");
                    if (m_canvasGO == null)
                    {
                        Debug.LogError("无法找到Canvas对象!");
                        return null;
                    }
                }
                return m_canvasGO;
            }
            private set
            {
                m_canvasGO = value;
            }
        }
        /// <summary>
        /// 指定Canvas对象
        /// </summary>
        public static void SetCanvas(GameObject go)
        {
            // An object without a Canvas component is only logged, not rejected, and it still
            // becomes the root.
            if (go.GetComponent<Canvas>() == null)
            {
                Debug.Log("指定对象不是画布!");
            }
            CanvasGo = go;
        }
        /// <summary>
        /// 得到指定UI对象，path为“子对象/子对象”依此类推.
        /// </summary>
        public static GameObject FindUIGO(GameObject parent, string path)
        {
            if (parent == null)
            {
                Debug.LogError("父对象为null!");
                return null;
            }
            // Transform.Find reads the path as child names separated by '/', for example
            // "Panel/Button".
            Transform child = parent.transform.Find(path);
            return child == null ? null : child.gameObject;
        }
        /// <summary>
        /// UICanvas中的path路径寻找对象.
        /// </summary>
        public static GameObject FindUIGO(string path)
        {
            return FindUIGO(CanvasGo, path);
        }
        /// <summary>
        /// 寻找指定的游戏对象的指定组件(path路径由父对象指出)
        /// </summary>
        public static T GetComponent<T>(this GameObject parent, string path) where T : Component
        {
            // As an extension that takes a path, this is called as
            // go.GetComponent<Button>("Panel/Button"), and it returns null with an error log when
            // the path is not found.
            GameObject go = FindUIGO(parent, path);
            if (go == null)
            {
                Debug.LogError("找不到对应路径的对象!");
                return null;
            }
            return go.GetComponent<T>();
        }
        private static GameObject m_canvasGO = null;
    }
}
