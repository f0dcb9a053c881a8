// Stand-in for the Mapbox SDK: runs coroutines for objects that are not MonoBehaviours.
using System.Collections;
using UnityEngine;

namespace Mapbox.Unity.Utilities
{
    public class Runnable : MonoBehaviour
    {
        static Runnable _instance;

        public static void Run(IEnumerator routine)
        {
            if (_instance == null)
            {
                var go = new GameObject("_Runnable");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<Runnable>();
            }
            _instance.StartCoroutine(routine);
        }
    }
}
