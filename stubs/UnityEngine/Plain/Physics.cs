// Stand-in for UnityEngine's 3D physics (Unity engine): colliders and rigidbodies keep their values; queries test rays against colliders' world boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        // The world-space box around the collider's shape; empty when disabled or inactive, as in Unity.
        public Bounds bounds
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return new Bounds();
                var local = LocalBounds();
                Vector3 c = local.center, e = local.extents;
                var b = new Bounds(transform.TransformPoint(c - e), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return b;
            }
        }
        internal virtual Bounds LocalBounds() => new Bounds(Vector3.zero, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds() => new Bounds(center, size);
    }

    public class MeshCollider : Collider
    {
        public bool convex { get; set; }
        // Unity gives a new mesh collider the mesh of the MeshFilter beside it.
        internal override Bounds LocalBounds()
        {
            var filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct LayerMask
    {
        // Unity's built-in layers, then the game's own in a fixed order.
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", "Hero", "Inventory", "InventoryEndGameUI" };
        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            bool any = false;
            foreach (var hit in Sweep(new[] { ray.origin }, ray.direction, float.PositiveInfinity, 0f))
                if (!any || hit.distance < hitInfo.distance) { hitInfo = hit; any = true; }
            return any;
        }

        // The capsule (a segment with a radius) swept along direction: each collider's box, grown by the radius, is tested
        // with rays from points along the segment.
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance)
        {
            var starts = new Vector3[9];
            for (int i = 0; i < starts.Length; i++) starts[i] = Vector3.Lerp(point1, point2, i / 8f);
            return Sweep(starts, direction, maxDistance, radius).ToArray();
        }

        // One hit per enabled collider of the active scene: the nearest over all start points.
        static List<RaycastHit> Sweep(Vector3[] starts, Vector3 direction, float maxDistance, float radius)
        {
            var hits = new List<RaycastHit>();
            direction = direction.normalized;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled) continue;
                var box = c.bounds;
                box.Expand(radius * 2f);
                float best = float.PositiveInfinity;
                Vector3 from = starts[0];
                foreach (var s in starts)
                    if (box.IntersectRay(new Ray(s, direction), out float d) && d <= maxDistance && d < best) { best = d; from = s; }
                if (!float.IsPositiveInfinity(best)) hits.Add(new RaycastHit { collider = c, distance = best, point = from + direction * best });
            }
            return hits;
        }
    }
}
