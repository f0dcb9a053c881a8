// Stand-in for the Unity engine: the transform tree (position, rotation, scale, parent, children) and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentField;
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return parentField == null ? localPos : parentField.TransformPoint(localPos); }
            set { localPos = parentField == null ? value : parentField.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentField == null ? localRot : parentField.rotation * localRot; }
            set { localRot = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parentField == null ? localScl : Vector3.Scale(parentField.lossyScale, localScl); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = localPos + localRot * Vector3.Scale(localScl, p);
            return parentField == null ? q : parentField.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = parentField == null ? p : parentField.InverseTransformPoint(p);
            return Vector3.Scale(Inv(localScl), Quaternion.Inverse(localRot) * (q - localPos));
        }

        static Vector3 Inv(Vector3 s) { return new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z); }

        // Both in the object's own space, as Unity's defaults.
        public void Translate(Vector3 v) { position += rotation * v; }
        public void Rotate(Vector3 axis, float angle) { localRot = localRot * Quaternion.AngleAxis(angle, axis); }

        // Hierarchy
        public Transform parent { get { return parentField; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.parentField != null) t = t.parentField; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// Unlike Unity, whose enumerator reads the live child list by index, this enumerates a
        /// copy taken at the start, so reparenting children inside a foreach still visits every
        /// original child once.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentField)
                if (t == p) return true;
            return false;
        }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentField) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            SetParentRaw(p);
            GameObject.RootChanged(gameObject, p == null);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScl = p == null ? ws : Vector3.Scale(ws, Inv(p.lossyScale));
            }
            if (gameObject.inScene && !wasActive && gameObject.activeInHierarchy) PlayerLoop.Activate(gameObject);
            else if (gameObject.inScene && wasActive && !gameObject.activeInHierarchy) PlayerLoop.Deactivate(gameObject);
        }

        internal void SetParentRaw(Transform p)
        {
            if (parentField != null) parentField.children.Remove(this);
            parentField = p;
            if (p != null) p.children.Add(this);
        }

        internal void CopyLocalFrom(Transform src)
        {
            localPos = src.localPos;
            localRot = src.localRot;
            localScl = src.localScl;
            if (this is RectTransform r && src is RectTransform s) r.CopyRect(s);
        }

        // Replaces the plain transform 'old' in the tree (when a RectTransform is added to its object).
        internal void TakeOver(Transform old)
        {
            CopyLocalFrom(old);
            parentField = old.parentField;
            if (parentField != null) parentField.children[parentField.children.IndexOf(old)] = this;
            foreach (Transform c in old.children)
            {
                c.parentField = this;
                children.Add(c);
            }
        }

        /// <summary>
        /// Unlike Unity, a root object always gives 0 here and SetSiblingIndex leaves it alone;
        /// Unity orders the scene's root objects as well.
        /// </summary>
        public int GetSiblingIndex() { return parentField == null ? 0 : parentField.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (parentField == null) return;
            List<Transform> list = parentField.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        // Find by name or path ("a/b"); a missing part is created as an active placeholder, but under
        // an object the game created itself it is missing (null), as in Unity.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Transform next = t.children.Find(c => c.name == part);
                if (next == null)
                {
                    if (!t.gameObject.placeholder) return null;
                    var go = new GameObject(part, true, t.gameObject.template);
                    go.placeholder = true;
                    next = go.transform;
                    next.SetParentRaw(t);
                    if (t.gameObject.inScene) go.AttachToScene(t.gameObject);
                }
                t = next;
            }
            return t;
        }
        public Transform FindChild(string path) { return Find(path); }

        internal override void DestroyNow()
        {
            if (gameObject != null && !gameObject.destroyed && gameObject.transform == this) gameObject.DestroyNow();
            destroyed = true;
        }
    }

    public partial class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 anchorMinField = new Vector2(0.5f, 0.5f), anchorMaxField = new Vector2(0.5f, 0.5f), pivotField = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get { return anchorMinField; } set { Vector2 a = anchoredPosition; anchorMinField = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get { return anchorMaxField; } set { Vector2 a = anchoredPosition; anchorMaxField = value; anchoredPosition = a; } }
        public Vector2 pivot { get { return pivotField; } set { pivotField = value; } }
        public Vector2 sizeDelta { get; set; }

        internal void CopyRect(RectTransform s)
        {
            anchorMinField = s.anchorMinField;
            anchorMaxField = s.anchorMaxField;
            pivotField = s.pivotField;
            sizeDelta = s.sizeDelta;
        }

        Rect ParentRect { get { RectTransform p = parent as RectTransform; return p != null ? p.rect : new Rect(0, 0, 0, 0); } }
        Vector2 AnchorRef
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 a = new Vector2(Mathf.Lerp(anchorMinField.x, anchorMaxField.x, pivotField.x), Mathf.Lerp(anchorMinField.y, anchorMaxField.y, pivotField.y));
                return new Vector2(pr.x + a.x * pr.width, pr.y + a.y * pr.height);
            }
        }

        public Vector2 anchoredPosition
        {
            get { Vector3 l = localPosition; return new Vector2(l.x, l.y) - AnchorRef; }
            set { Vector2 a = AnchorRef + value; localPosition = new Vector3(a.x, a.y, localPosition.z); }
        }
        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 size = sizeDelta + new Vector2((anchorMaxField.x - anchorMinField.x) * pr.width, (anchorMaxField.y - anchorMinField.y) * pr.height);
                return new Rect(-pivotField.x * size.x, -pivotField.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect;
            Vector2 s = sizeDelta;
            if (axis == Axis.Horizontal) s.x = size - pr.width * (anchorMaxField.x - anchorMinField.x);
            else s.y = size - pr.height * (anchorMaxField.y - anchorMinField.y);
            sizeDelta = s;
        }
    }
}
