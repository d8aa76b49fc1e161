// Stand-in for UnityEngine's 3D physics (Unity engine): colliders and rigidbodies keep their values; queries test rays against colliders' world boxes;
// each physics step sends OnTrigger*/OnCollision* for colliders whose world boxes overlap.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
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
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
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
        static Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();

        // One physics step (the host calls it after each FixedUpdate), Unity's rules: a pair with a trigger and at least one
        // rigidbody gets OnTriggerEnter/Stay/Exit; two solid colliders with a non-kinematic rigidbody get OnCollisionEnter/Stay/Exit.
        // Both objects (and the objects of their rigidbodies) get the message, disabled scripts included. A pair that ends because
        // a collider was disabled or destroyed gets no Exit, as in Unity.
        internal static void Step()
        {
            var all = Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.bounds.size != Vector3.zero).ToArray();
            var boxes = all.Select(c => c.bounds).ToArray();
            var bodies = all.Select(c => c.attachedRigidbody).ToArray();
            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    if (bodies[i] == null && bodies[j] == null || bodies[i] != null && bodies[i] == bodies[j]) continue;
                    bool trigger = all[i].isTrigger || all[j].isTrigger;
                    if (!trigger && !(bodies[i] != null && !bodies[i].isKinematic || bodies[j] != null && !bodies[j].isKinematic)) continue;
                    if (!boxes[i].Intersects(boxes[j])) continue;
                    var key = all[i].GetInstanceID() < all[j].GetInstanceID() ? (all[i], all[j]) : (all[j], all[i]);
                    now[key] = trigger;
                }
            var before = contacts;
            contacts = now;
            foreach (var p in now)
                Contact(p.Key.Item1, p.Key.Item2, p.Value, before.ContainsKey(p.Key) ? "Stay" : "Enter");
            foreach (var p in before)
                if (!now.ContainsKey(p.Key) && Alive(p.Key.Item1) && Alive(p.Key.Item2))
                    Contact(p.Key.Item1, p.Key.Item2, p.Value, "Exit");
        }

        internal static void ClearContacts() => contacts.Clear();

        static bool Alive(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        static void Contact(Collider a, Collider b, bool trigger, string phase)
        {
            Notify(a, b, trigger, phase);
            if (Alive(a) && Alive(b)) Notify(b, a, trigger, phase);
        }

        static void Notify(Collider self, Collider other, bool trigger, string phase)
        {
            object arg = trigger ? other : new Collision { collider = other };
            var name = (trigger ? "OnTrigger" : "OnCollision") + phase;
            var body = self.attachedRigidbody;
            foreach (var go in body != null && body.gameObject != self.gameObject ? new[] { self.gameObject, body.gameObject } : new[] { self.gameObject })
                foreach (var mb in go.GetComponents<MonoBehaviour>())
                    if (!mb.destroyed) Messages.Send(mb, name, arg);
        }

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
