// Stand-in for the Unity engine: the application (platform and data folders from settings), PlayerPrefs and the Android bridge.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static partial class Application
    {
        // UNITY_PLATFORM: Android (default), WindowsEditor, IPhonePlayer...
        public static RuntimePlatform platform
        {
            get
            {
                string s = Environment.GetEnvironmentVariable("UNITY_PLATFORM");
                return Enum.TryParse(s, true, out RuntimePlatform p) ? p : RuntimePlatform.Android;
            }
        }
        public static bool isEditor { get { return platform.ToString().EndsWith("Editor"); } }

        // UNITY_DATA_PATH: the data folder (default ./UnityData); the cache is its Cache subfolder.
        public static string persistentDataPath { get { return Folder(""); } }
        public static string temporaryCachePath { get { return Folder("Cache"); } }
        static string Folder(string sub)
        {
            string root = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
            string path = Path.GetFullPath(Path.Combine(string.IsNullOrEmpty(root) ? "UnityData" : root, sub)).TrimEnd(Path.DirectorySeparatorChar);
            Directory.CreateDirectory(path);
            return path;
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            // Unity ignores Quit in the editor; this stub sets the quit flag on every platform,
            // including an editor platform chosen through UNITY_PLATFORM.
            PlayerLoop.QuitRequested = true;
        }
        /// <summary>
        /// The URL is only logged, whereas Unity opens it with the system's handler, such as a
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
    }

    // Kept in persistentDataPath/PlayerPrefs.json, loaded on first use, written on each change.
    public static partial class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }
        static Store store;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Data
        {
            get
            {
                if (store == null)
                    store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { lock (typeof(PlayerPrefs)) return Data.ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { lock (typeof(PlayerPrefs)) return Data.floats.TryGetValue(key, out float v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { lock (typeof(PlayerPrefs)) return Data.strings.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, () => Data.ints[key] = value); }
        public static void SetFloat(string key, float value) { Set(key, () => Data.floats[key] = value); }
        public static void SetString(string key, string value) { Set(key, () => Data.strings[key] = value); }
        public static bool HasKey(string key) { lock (typeof(PlayerPrefs)) return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key); }
        public static void DeleteKey(string key) { Set(key, null); }
        public static void DeleteAll() { lock (typeof(PlayerPrefs)) store = new Store(); Save(); }
        public static void Save() { lock (typeof(PlayerPrefs)) File.WriteAllText(FilePath, JsonSerializer.Serialize(Data)); }

        static void Set(string key, Action write)
        {
            lock (typeof(PlayerPrefs))
            {
                Data.ints.Remove(key);
                Data.floats.Remove(key);
                Data.strings.Remove(key);
                write?.Invoke();
                Save();
            }
        }
    }

    // The Java side of Android: calls are logged and answer the default.
    public partial class AndroidJavaObject : IDisposable
    {
        protected readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }
        /// <summary>
        /// Nothing reaches Java here: the call is only logged, whereas Unity invokes the Java
        /// method through JNI.
        /// </summary>
        public void Call(string methodName, params object[] args) { Debug.Log("AndroidJava " + className + "." + methodName + "(" + string.Join(", ", args) + ")"); }
        public void CallStatic(string methodName, params object[] args) { Call(methodName, args); }
        public T GetStatic<T>(string fieldName)
        {
            Debug.Log("AndroidJava " + className + "." + fieldName);
            // Unity reads the real static field; here a field asked for as an AndroidJavaObject
            // gives a new object named class.field, and any other type gives its default value.
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + fieldName) : default(T);
        }
        /// <summary>
        /// Empty here; Unity's Dispose releases the underlying Java reference.
        /// </summary>
        public void Dispose() { }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
