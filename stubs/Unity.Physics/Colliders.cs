// Stand-in for Unity.Physics colliders (Unity Physics 0.51): blobs of simple shapes (sphere, box, capsule, cylinder) that share
// one header, so a Collider* can be cast to the concrete shape as in Unity. Shapes are tested by their signed distance.
using System;
using System.Runtime.InteropServices;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics
{
    public enum ColliderType : byte { Convex, Sphere, Capsule, Triangle, Quad, Box, Cylinder, Mesh, Compound, Terrain }
    public enum CollisionType : byte { Convex, Composite, Terrain }
    public enum CollisionResponsePolicy : byte { Collide, RaiseTriggerEvents, CollideRaiseCollisionEvents, None }

    public struct CollisionFilter : IEquatable<CollisionFilter>
    {
        public uint BelongsTo;
        public uint CollidesWith;
        public int GroupIndex;
        public static readonly CollisionFilter Default = new CollisionFilter { BelongsTo = 0xffffffff, CollidesWith = 0xffffffff };
        public static readonly CollisionFilter Zero = new CollisionFilter();
        public bool IsEmpty => BelongsTo == 0 || CollidesWith == 0;
        public static bool IsCollisionEnabled(CollisionFilter a, CollisionFilter b)
        {
            if (a.GroupIndex > 0 && a.GroupIndex == b.GroupIndex) return true;
            if (a.GroupIndex < 0 && a.GroupIndex == b.GroupIndex) return false;
            return (a.BelongsTo & b.CollidesWith) != 0 && (b.BelongsTo & a.CollidesWith) != 0;
        }
        public bool Equals(CollisionFilter o) => BelongsTo == o.BelongsTo && CollidesWith == o.CollidesWith && GroupIndex == o.GroupIndex;
        public override bool Equals(object obj) => obj is CollisionFilter f && Equals(f);
        public override int GetHashCode() => HashCode.Combine(BelongsTo, CollidesWith, GroupIndex);
    }

    public struct Material
    {
        public CollisionResponsePolicy CollisionResponse;
        public float Friction;
        public static readonly Material Default = new Material { CollisionResponse = CollisionResponsePolicy.Collide, Friction = 0.5f };
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct ColliderHeader
    {
        public ColliderType Type;
        public CollisionType CollisionType;
        public CollisionFilter Filter;
        public Material Material;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Collider
    {
        internal ColliderHeader m_Header;
        public ColliderType Type => m_Header.Type;
        public CollisionType CollisionType => m_Header.CollisionType;
        public CollisionFilter Filter { get => m_Header.Filter; set => m_Header.Filter = value; }

        /// <summary>Signed distance from a point in collider space to the shape's surface.</summary>
        internal unsafe float Distance(float3 p)
        {
            fixed (Collider* c = &this)
            {
                // Only Sphere, Box, Capsule and Cylinder get a distance here. Every other type
                // returns float.MaxValue, so in this stub such colliders are never hit by rays,
                // collider casts or distance queries, while Unity Physics handles them.
                switch (m_Header.Type)
                {
                    case ColliderType.Sphere: { var g = ((SphereCollider*)c)->Geometry; return math.length(p - g.Center) - g.Radius; }
                    case ColliderType.Box:
                    {
                        var g = ((BoxCollider*)c)->Geometry;
                        var q = math.abs(math.mul(math.inverse(g.Orientation), p - g.Center)) - (g.Size * 0.5f - g.BevelRadius);
                        return math.length(math.max(q, 0f)) + math.min(math.max(q.x, math.max(q.y, q.z)), 0f) - g.BevelRadius;
                    }
                    case ColliderType.Capsule:
                    {
                        var g = ((CapsuleCollider*)c)->Geometry;
                        var ab = g.Vertex1 - g.Vertex0;
                        var t = math.lengthsq(ab) > 0f ? math.saturate(math.dot(p - g.Vertex0, ab) / math.lengthsq(ab)) : 0f;
                        return math.length(p - (g.Vertex0 + ab * t)) - g.Radius;
                    }
                    case ColliderType.Cylinder:
                    {
                        // BevelRadius and SideCount are ignored, so this is an exact round
                        // cylinder around local z. Unity Physics builds the cylinder as a convex
                        // hull with SideCount sides and a bevel.
                        var g = ((CylinderCollider*)c)->Geometry;
                        var l = math.mul(math.inverse(g.Orientation), p - g.Center);
                        var d = new float2(math.length(new float2(l.x, l.y)) - g.Radius, math.abs(l.z) - g.Height * 0.5f);
                        return math.min(math.max(d.x, d.y), 0f) + math.length(math.max(d, 0f));
                    }
                    default: return float.MaxValue;
                }
            }
        }

        /// <summary>Whether a point in collider space lies within MaxDistance of the shape (inside counts as 0).</summary>
        public bool CalculateDistance(PointDistanceInput input, out DistanceHit closestHit)
        {
            // Points inside are clamped to distance 0, and only Distance is filled in. Unity
            // Physics reports a negative distance for overlap and also sets the closest surface
            // Position and SurfaceNormal.
            var d = math.max(0f, Distance(input.Position));
            closestHit = new DistanceHit { Distance = d };
            return CollisionFilter.IsCollisionEnabled(input.Filter, Filter) && d <= input.MaxDistance;
        }

        /// <summary>Points on and in the shape, used to sweep it (collider casts): each point with the returned radius.</summary>
        internal unsafe float3[] SamplePoints(out float radius)
        {
            fixed (Collider* c = &this)
            {
                radius = 0f;
                switch (m_Header.Type)
                {
                    case ColliderType.Sphere: { var g = ((SphereCollider*)c)->Geometry; radius = g.Radius; return new[] { g.Center }; }
                    case ColliderType.Capsule:
                    {
                        var g = ((CapsuleCollider*)c)->Geometry; radius = g.Radius;
                        return new[] { g.Vertex0, math.lerp(g.Vertex0, g.Vertex1, 0.5f), g.Vertex1 };
                    }
                    case ColliderType.Box: case ColliderType.Cylinder:
                    {
                        float3 center, half; quaternion o;
                        if (m_Header.Type == ColliderType.Box) { var g = ((BoxCollider*)c)->Geometry; center = g.Center; half = g.Size * 0.5f; o = g.Orientation; }
                        else { var g = ((CylinderCollider*)c)->Geometry; center = g.Center; half = new float3(g.Radius, g.Radius, g.Height * 0.5f); o = g.Orientation; }
                        var pts = new float3[27];
                        int n = 0;
                        for (int x = -1; x <= 1; x++) for (int y = -1; y <= 1; y++) for (int z = -1; z <= 1; z++)
                            pts[n++] = center + math.mul(o, half * new float3(x, y, z));
                        return pts;
                    }
                    default: return Array.Empty<float3>();
                }
            }
        }
    }

    public struct PointDistanceInput { public float3 Position; public float MaxDistance; public CollisionFilter Filter; }

    public struct SphereGeometry { public float3 Center; public float Radius; }
    public struct BoxGeometry { public float3 Center; public quaternion Orientation; public float3 Size; public float BevelRadius; }
    public struct CapsuleGeometry { public float3 Vertex0; public float3 Vertex1; public float Radius; }
    public struct CylinderGeometry
    {
        public float3 Center; public quaternion Orientation; public float Height; public float Radius; public float BevelRadius; public int SideCount;
    }

    internal static unsafe class ColliderBlob
    {
        public static BlobAssetReference<Collider> Create<TShape, TGeometry>(ColliderType type, TGeometry geometry, CollisionFilter filter, Material material)
            where TShape : unmanaged where TGeometry : unmanaged
        {
            // The geometry is stored as given, with no checks. The Unity Physics Create methods
            // throw ArgumentException for invalid geometry, such as a negative radius or
            // non-finite values.
            var r = BlobAssetReference<Collider>.Allocate(sizeof(TShape), out var data);
            var h = (ColliderHeader*)data;
            h->Type = type;
            h->CollisionType = CollisionType.Convex;
            h->Filter = filter;
            h->Material = material;
            *(TGeometry*)(data + sizeof(ColliderHeader)) = geometry;
            return r;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SphereCollider
    {
        internal ColliderHeader m_Header;
        SphereGeometry geometry;
        public SphereGeometry Geometry { get => geometry; set => geometry = value; }
        public ColliderType Type => m_Header.Type;
        public CollisionFilter Filter { get => m_Header.Filter; set => m_Header.Filter = value; }
        public Material Material { get => m_Header.Material; set => m_Header.Material = value; }
        public static BlobAssetReference<Collider> Create(SphereGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        public static BlobAssetReference<Collider> Create(SphereGeometry geometry, CollisionFilter filter) => Create(geometry, filter, Material.Default);
        public static BlobAssetReference<Collider> Create(SphereGeometry geometry, CollisionFilter filter, Material material) =>
            ColliderBlob.Create<SphereCollider, SphereGeometry>(ColliderType.Sphere, geometry, filter, material);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BoxCollider
    {
        internal ColliderHeader m_Header;
        BoxGeometry geometry;
        public BoxGeometry Geometry { get => geometry; set => geometry = value; }
        public ColliderType Type => m_Header.Type;
        public CollisionFilter Filter { get => m_Header.Filter; set => m_Header.Filter = value; }
        public Material Material { get => m_Header.Material; set => m_Header.Material = value; }
        public static BlobAssetReference<Collider> Create(BoxGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        public static BlobAssetReference<Collider> Create(BoxGeometry geometry, CollisionFilter filter) => Create(geometry, filter, Material.Default);
        public static BlobAssetReference<Collider> Create(BoxGeometry geometry, CollisionFilter filter, Material material) =>
            ColliderBlob.Create<BoxCollider, BoxGeometry>(ColliderType.Box, geometry, filter, material);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CapsuleCollider
    {
        internal ColliderHeader m_Header;
        CapsuleGeometry geometry;
        public CapsuleGeometry Geometry { get => geometry; set => geometry = value; }
        public ColliderType Type => m_Header.Type;
        public CollisionFilter Filter { get => m_Header.Filter; set => m_Header.Filter = value; }
        public Material Material { get => m_Header.Material; set => m_Header.Material = value; }
        public static BlobAssetReference<Collider> Create(CapsuleGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        public static BlobAssetReference<Collider> Create(CapsuleGeometry geometry, CollisionFilter filter) => Create(geometry, filter, Material.Default);
        public static BlobAssetReference<Collider> Create(CapsuleGeometry geometry, CollisionFilter filter, Material material) =>
            ColliderBlob.Create<CapsuleCollider, CapsuleGeometry>(ColliderType.Capsule, geometry, filter, material);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CylinderCollider
    {
        internal ColliderHeader m_Header;
        CylinderGeometry geometry;
        public CylinderGeometry Geometry { get => geometry; set => geometry = value; }
        public ColliderType Type => m_Header.Type;
        public CollisionFilter Filter { get => m_Header.Filter; set => m_Header.Filter = value; }
        public Material Material { get => m_Header.Material; set => m_Header.Material = value; }
        public static BlobAssetReference<Collider> Create(CylinderGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        public static BlobAssetReference<Collider> Create(CylinderGeometry geometry, CollisionFilter filter) => Create(geometry, filter, Material.Default);
        public static BlobAssetReference<Collider> Create(CylinderGeometry geometry, CollisionFilter filter, Material material) =>
            ColliderBlob.Create<CylinderCollider, CylinderGeometry>(ColliderType.Cylinder, geometry, filter, material);
    }
}
