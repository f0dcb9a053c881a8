// Stand-in for the Unity engine: scenes (just names); loading one destroys every root not kept by DontDestroyOnLoad.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        public string name { get; internal set; }
    }

    public static partial class SceneManager
    {
        static string active = "0_InitialScene";
        static readonly List<KeyValuePair<string, AsyncOperation>> loads = new List<KeyValuePair<string, AsyncOperation>>();

        public static Scene GetActiveScene() { return new Scene { name = active }; }

        // The load happens at the end of the current frame.
        public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            // In this stub progress is 0.9 at once, unlike Unity, where it rises while the scene
            // loads and stops at 0.9 only when activation is held back.
            var op = new AsyncOperation { progress = 0.9f };
            loads.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        internal static void FinishLoads()
        {
            while (loads.Count > 0 && loads[0].Value.allowSceneActivation)
            {
                var load = loads[0];
                loads.RemoveAt(0);
                foreach (GameObject root in GameObject.Roots())
                    if (!root.keepOnLoad) root.DestroyNow();
                active = load.Key;
                Debug.Log("Scene loaded: " + active);
                load.Value.Complete();
            }
        }
    }
}
