// Stand-in for the Unity engine: game objects, their components, lookups and placeholders.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad, placeholder, template, inScene, dying;
        // Prefab data: the serialized field this object is bound to.
        internal string fieldName;
        bool activeField = true;
        Transform tf;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, false) { AttachToScene(null); }
        internal GameObject(string name, bool rect, bool tmpl)
        {
            this.name = name;
            template = tmpl;
            tf = rect ? new RectTransform() : new Transform();
            AttachComponent(tf);
        }

        internal static List<GameObject> Roots() { return new List<GameObject>(roots); }

        // Registers a detached (or template-built) tree as a scene object and starts its behaviours.
        internal void AttachToScene(GameObject parent)
        {
            foreach (Transform t in transform.GetComponentsInChildren<Transform>(true)) t.gameObject.template = parent != null && parent.template;
            if (template) return;
            if (transform.parent == null && !roots.Contains(this)) roots.Add(this);
            inScene = true;
            PlayerLoop.Activate(this);
        }

        internal void CopyStateFrom(GameObject src)
        {
            activeField = src.activeField;
            placeholder = src.placeholder;
            fieldName = src.fieldName;
            tag = src.tag;
            layer = src.layer;
        }

        public Transform transform { get { return tf; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get { return activeField; } }
        public bool activeInHierarchy { get { return activeField && !template && !destroyed && (tf.parent == null || tf.parent.gameObject.activeInHierarchy); } }
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (value == activeField) return;
            bool was = activeInHierarchy;
            activeField = value;
            if (was != activeInHierarchy)
            {
                if (value) PlayerLoop.Activate(this);
                else PlayerLoop.Deactivate(this);
            }
        }

        // Components
        internal void AttachComponent(Component c)
        {
            c.gameObjectField = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(tf is RectTransform)) SwapToRect();
                return tf;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponents(r.m_Type0).Length == 0) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(c);
            if (placeholder) FillPlaceholders(c);
            if (activeInHierarchy) PlayerLoop.AwakeAndEnable(c);
            return c;
        }

        void SwapToRect()
        {
            var r = new RectTransform();
            r.gameObjectField = this;
            r.TakeOver(tf);
            components[components.IndexOf(tf)] = r;
            tf.destroyed = true;
            tf = r;
        }

        // A placeholder's component gets, for each empty serialized GameObject/Component field, the object bound to it
        // or a placeholder child (a component of a type already being filled gets none, so that nesting ends).
        static readonly HashSet<Type> filling = new HashSet<Type>();
        void FillPlaceholders(Component c)
        {
            if (c.GetType().Assembly == typeof(Object).Assembly || !filling.Add(c.GetType())) return;
            try
            {
                for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool isGo = f.FieldType == typeof(GameObject);
                        if (!isGo && !typeof(Component).IsAssignableFrom(f.FieldType) || !IsSerialized(f)) continue;
                        if (f.GetValue(c) as Object) continue;
                        Transform child = Array.Find(tf.GetComponentsInChildren<Transform>(true), x => x.gameObject.fieldName == f.Name) ?? tf.Find(f.Name);
                        if (isGo) f.SetValue(c, child.gameObject);
                        else if (!f.FieldType.IsAbstract) f.SetValue(c, child.gameObject.GetComponent(f.FieldType));
                    }
                }
            }
            finally { filling.Remove(c.GetType()); }
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            // On a placeholder object a missing component is added and returned, whereas Unity's
            // GetComponent gives null when none is attached.
            return PlaceholderAdd(type);
        }

        Component PlaceholderAdd(Type type)
        {
            if (!placeholder || destroyed || type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type)) return null;
            return AddComponent(type);
        }

        public T[] GetComponents<T>() { return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c); }
        public Component[] GetComponents(Type type)
        {
            return components.FindAll(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            Component[] found = GetComponentsInChildren(type, includeInactive);
            // An inactive placeholder answers with the component it already has, not a second one.
            return found.Length > 0 ? found[0] : placeholder ? GetComponent(type) : null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            Collect(type, includeInactive, list);
            return list.ToArray();
        }
        void Collect(Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !activeInHierarchy && !template) return;
            if (!includeInactive && !activeField) return;
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
            foreach (Transform child in tf.children) child.gameObject.Collect(type, includeInactive, list);
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component GetComponentInParent(Type type)
        {
            // Unlike Unity, this search also returns components on inactive objects, and for a
            // placeholder it adds a missing component instead of giving null.
            for (Transform t = tf; t != null; t = t.parent)
                foreach (Component c in t.gameObject.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return PlaceholderAdd(type);
        }

        // Messages: every MonoBehaviour of this object whose method has the name.
        public void SendMessage(string methodName) { SendMessage(methodName, null); }
        public void SendMessage(string methodName, object value)
        {
            bool found = false;
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour)) continue;
                found |= PlayerLoop.CallMessage(c, methodName, value);
            }
            if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // Lookups: a missing object is created as an active placeholder, except the map's containers,
        // which no scene holds: the game creates them itself when Find answers null.
        static readonly HashSet<string> madeByGame = new HashSet<string> { "PastureParent", "DebrisParent", "Line" };
        public static GameObject Find(string name)
        {
            string[] parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            if (parts.Length == 1 && !name.StartsWith("/"))
            {
                foreach (GameObject root in Roots())
                {
                    GameObject hit = root.FindActive(parts[0]);
                    if (hit != null) return hit;
                }
                if (madeByGame.Contains(parts[0])) return null;
            }
            GameObject top = roots.Find(r => r.name == parts[0] && r.activeInHierarchy) ?? CreatePlaceholderRoot(parts[0]);
            return parts.Length == 1 ? top : top.transform.Find(string.Join("/", parts, 1, parts.Length - 1))?.gameObject;
        }

        GameObject FindActive(string n)
        {
            if (!activeInHierarchy) return null;
            if (name == n) return this;
            foreach (Transform child in tf.children)
            {
                GameObject hit = child.gameObject.FindActive(n);
                if (hit != null) return hit;
            }
            return null;
        }

        static GameObject CreatePlaceholderRoot(string name)
        {
            var go = new GameObject(name, true, false);
            go.placeholder = true;
            if (name.Contains("Canvas"))
            {
                var r = (RectTransform)go.transform;
                r.sizeDelta = new Vector2(Screen.width, Screen.height);
                r.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            }
            if (name == "Main Camera") go.tag = "MainCamera";
            go.AttachToScene(null);
            return go;
        }

        // A blank inactive-template prefab (not in the scene) for Resources.Load.
        internal static GameObject CreateTemplate(string name)
        {
            var go = new GameObject(name, true, true);
            go.placeholder = true;
            return go;
        }

        internal override void DestroyNow()
        {
            if (destroyed || dying) return;
            dying = true;
            if (inScene && activeInHierarchy) PlayerLoop.Deactivate(this);
            activeField = false;
            foreach (Transform child in tf.children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in components.ToArray())
                if (c != tf) c.DestroyNow();
            if (tf.parent != null) tf.SetParentRaw(null);
            roots.Remove(this);
            tf.destroyed = destroyed = true;
        }

        internal void RemoveComponent(Component c) { components.Remove(c); }
        internal static void RootChanged(GameObject go, bool isRoot)
        {
            if (isRoot && go.inScene && !go.destroyed) { if (!roots.Contains(go)) roots.Add(go); }
            else roots.Remove(go);
        }
    }
}
