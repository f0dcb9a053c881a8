// Stand-in for the Unity engine: the frame loop and the MonoBehaviour life cycle, driven by the start.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class PlayerLoop
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> delayedDestroy = new List<KeyValuePair<float, Object>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        public static bool QuitRequested { get; internal set; }

        // One frame: time, Start, Update, coroutines, LateUpdate, image effects, end-of-frame coroutines, scene load, destroys.
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            foreach (MonoBehaviour b in Live())
            {
                if (b.started || !b.isActiveAndEnabled || b.destroyed) continue;
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in Live())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, "Update");
            RunRoutines(false);
            foreach (MonoBehaviour b in Live())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, "LateUpdate");
            foreach (MonoBehaviour b in Live())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) RenderImage(b);
            RunRoutines(true);
            SceneManagement.SceneManager.FinishLoads();
            foreach (Object o in pendingDestroy.ToArray()) o.DestroyNow();
            pendingDestroy.Clear();
            foreach (var d in delayedDestroy.ToArray())
            {
                if (d.Key > Time.time) continue;
                delayedDestroy.Remove(d);
                d.Value.DestroyNow();
            }
            Input.EndFrame();
        }

        // Ends the player: OnApplicationQuit on every behaviour, then every object is destroyed.
        public static void Shutdown()
        {
            foreach (MonoBehaviour b in Live()) Call(b, "OnApplicationQuit");
            foreach (GameObject root in GameObject.Roots()) root.DestroyNow();
        }

        static MonoBehaviour[] Live() { return behaviours.ToArray(); }

        static void RunRoutines(bool endOfFrame)
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.Stop(); continue; }
                if (c.Ready(endOfFrame)) c.Step();
            }
            routines.RemoveAll(c => c.done);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f) delayedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
            else if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        // OnRenderImage(source, destination) of a behaviour on an enabled camera; the camera keeps the destination.
        static void RenderImage(MonoBehaviour b)
        {
            var c = (Camera)b.gameObject.components.Find(x => x is Camera cam && cam.enabled && !cam.destroyed);
            MethodInfo m = c == null ? null : b.GetType().GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) Invoke(b, m, new object[] { new RenderTexture(c.pixelWidth, c.pixelHeight, 24), c.image = new RenderTexture(c.pixelWidth, c.pixelHeight, 24) });
        }

        // Life cycle
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (!go.activeInHierarchy) return;
                else if (!c.destroyed) AwakeAndEnable(c);
            foreach (Transform child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        internal static void AwakeAndEnable(Component c)
        {
            if (!(c is MonoBehaviour b)) return;
            if (!b.awoken)
            {
                b.awoken = true;
                behaviours.Add(b);
                Call(b, "Awake");
            }
            if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.onEnableCalled = true;
                Call(b, "OnEnable");
            }
        }

        // Called while the object is still active (before it is switched off or destroyed).
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour b)) continue;
                b.StopAllCoroutines();
                Disable(b);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        static void Disable(MonoBehaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Call(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour c)
        {
            if (!(c is MonoBehaviour b)) return;
            if (b.enabled) AwakeAndEnable(b);
            else Disable(b);
        }

        internal static void DestroyComponent(Component c)
        {
            if (!(c is MonoBehaviour b)) return;
            Disable(b);
            b.StopAllCoroutines();
            if (b.awoken) Call(b, "OnDestroy");
            behaviours.Remove(b);
        }

        // Reflection calls of the magic methods and of SendMessage.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            lock (methods)
            {
                if (methods.TryGetValue(key, out MethodInfo m)) return m;
                for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) { m = mi; break; }
                }
                methods[key] = m;
                return m;
            }
        }

        static void Call(MonoBehaviour b, string name)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return;
            object r = Invoke(b, m, null);
            if (r is System.Collections.IEnumerator e && b.gameObject.activeInHierarchy) b.StartCoroutine(e);
        }

        internal static bool CallMessage(Component c, string name, object value)
        {
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m == null) return false;
            object r = Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
            if (r is System.Collections.IEnumerator e && c is MonoBehaviour b) b.StartCoroutine(e);
            return true;
        }

        static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
