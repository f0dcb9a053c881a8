// Stand-in for the Unity engine: colliders, rigid bodies, layers and ray/sphere queries against collider bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct LayerMask
    {
        // Unity's built-in layers plus the game's own.
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Tile", "Pasture", "Debris" };

        public int value { get; set; }

        public static int NameToLayer(string name) => Array.IndexOf(names, name);

        public static int GetMask(params string[] layers)
        {
            int m = 0;
            foreach (string s in layers)
            {
                int l = NameToLayer(s);
                m |= l >= 0 ? 1 << l : 0;
            }
            return m;
        }

        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public partial struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
        /// <summary>
        /// This is always the collider's transform; Unity gives the attached Rigidbody's transform
        /// when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    public partial class Collider : Component
    {
        public bool enabled = true;

        // World-space axis-aligned bounds.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // The world box around a local box (all eight corners through the transform).
        protected Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 c = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(c, size)));
            }
            return b;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds => WorldBox(center, size);
    }

    // Bounds of the mesh's vertices (its own, else the MeshFilter's), else a unit box.
    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        public override Bounds bounds
        {
            get
            {
                Mesh mesh = sharedMesh;
                if (mesh == null)
                {
                    MeshFilter f = GetComponent<MeshFilter>();
                    mesh = f != null ? f.sharedMesh : null;
                }
                Vector3[] v = mesh != null ? mesh.vertices : null;
                if (v == null || v.Length == 0)
                {
                    return WorldBox(Vector3.zero, Vector3.one);
                }
                Bounds local = new Bounds(v[0], Vector3.zero);
                foreach (Vector3 p in v)
                {
                    local.Encapsulate(p);
                }
                return WorldBox(local.center, local.size);
            }
        }
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    // Stored only; nothing moves.
    public partial class Rigidbody : Component
    {
        public RigidbodyConstraints constraints;
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static IEnumerable<Collider> Active(int layerMask)
        {
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0)
                {
                    yield return c;
                }
            }
        }

        // The nearest collider hit; one the ray starts inside is not hit.
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hit = default;
            bool found = false;
            foreach (Collider c in Active(layerMask))
            {
                Bounds b = c.bounds;
                // Unlike Unity, which uses the collider's real shape, this tests each collider's
                // world axis-aligned box, so a ray can hit the empty corners around a rotated box
                // or a mesh.
                if (!b.Contains(ray.origin) && b.IntersectRay(ray, out float d) && d <= maxDistance && (!found || d < hit.distance))
                {
                    hit = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
                    found = true;
                }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0)
        {
            var list = new List<Collider>();
            foreach (Collider c in Active(layerMask))
            {
                // Unlike Unity, which tests real shapes, this measures the distance to each
                // collider's world axis-aligned box, so the empty space around a rotated box or a
                // mesh also counts as overlapping.
                if ((c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                {
                    list.Add(c);
                }
            }
            return list.ToArray();
        }
    }
}
