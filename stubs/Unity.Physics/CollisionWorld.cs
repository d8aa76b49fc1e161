// Stand-in for Unity.Physics.PhysicsWorld/CollisionWorld and its queries (Unity Physics 0.51): brute force over all bodies;
// rays by sphere tracing each shape's signed distance; collider casts sweep points sampled on the cast shape.
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct RigidBody
    {
        public BlobAssetReference<Collider> Collider;
        public Entity Entity;
        public float3 Position;
        public quaternion Rotation;
        public float Scale;
    }

    public struct RaycastInput
    {
        public float3 Start;
        public float3 End;
        public CollisionFilter Filter;
    }

    public unsafe struct ColliderCastInput
    {
        public Collider* Collider;
        public quaternion Orientation;
        public float3 Start;
        public float3 End;
    }

    public struct RaycastHit
    {
        public float Fraction;
        public float3 Position;
        public float3 SurfaceNormal;
        public int RigidBodyIndex;
        public Entity Entity;
        public Material Material;
    }

    public struct ColliderCastHit
    {
        public float Fraction;
        public float3 Position;
        public float3 SurfaceNormal;
        public int RigidBodyIndex;
        public Entity Entity;
        public Material Material;
    }

    public struct DistanceHit
    {
        public float Distance;
        public float Fraction;
        public float3 Position;
        public float3 SurfaceNormal;
        public int RigidBodyIndex;
        public Entity Entity;
    }

    public struct CollisionWorld : IDisposable
    {
        internal NativeArray<RigidBody> m_Bodies;
        public NativeArray<RigidBody> Bodies => m_Bodies;
        public int NumBodies => m_Bodies.IsCreated ? m_Bodies.Length : 0;
        public void Dispose() { if (m_Bodies.IsCreated) m_Bodies.Dispose(); }

        /// <summary>Signed distance from a world point to a body's surface.</summary>
        static unsafe float Sdf(in RigidBody b, float3 p, float inflate)
        {
            var local = math.mul(math.inverse(b.Rotation), p - b.Position) / b.Scale;
            return ((Collider*)b.Collider.GetUnsafePtr())->Distance(local) * b.Scale - inflate;
        }
        static float3 Normal(in RigidBody b, float3 p, float inflate)
        {
            const float h = 1e-3f;
            var n = new float3(Sdf(b, p + new float3(h, 0, 0), inflate) - Sdf(b, p - new float3(h, 0, 0), inflate),
                               Sdf(b, p + new float3(0, h, 0), inflate) - Sdf(b, p - new float3(0, h, 0), inflate),
                               Sdf(b, p + new float3(0, 0, h), inflate) - Sdf(b, p - new float3(0, 0, h), inflate));
            return math.normalizesafe(n);
        }
        /// <summary>Fraction along start..end where the (inflated) body is first touched, or -1.</summary>
        static float March(in RigidBody b, float3 start, float3 end, float inflate)
        {
            var length = math.length(end - start);
            var dir = length > 0f ? (end - start) / length : float3.zero;
            float t = 0f;
            // After 256 steps without reaching the surface, the body counts as missed. A ray that
            // grazes a surface can therefore miss here, where the Unity Physics ray test, which
            // does not stop after a step count, would report a hit.
            for (int i = 0; i < 256 && t <= length; i++)
            {
                var d = Sdf(b, start + dir * t, inflate);
                if (d < 1e-4f) return length > 0f ? t / length : 0f;
                t += d;
            }
            return -1f;
        }
        unsafe bool Usable(int i, CollisionFilter filter) =>
            m_Bodies[i].Collider.IsCreated && CollisionFilter.IsCollisionEnabled(filter, m_Bodies[i].Collider.Value.Filter);

        public bool CastRay(RaycastInput input) => CastRay(input, out _);
        public bool CastRay(RaycastInput input, out RaycastHit closestHit)
        {
            closestHit = default;
            float best = float.MaxValue;
            for (int i = 0; i < NumBodies; i++)
            {
                if (!Usable(i, input.Filter)) continue;
                var f = March(m_Bodies[i], input.Start, input.End, 0f);
                if (f < 0f || f >= best) continue;
                best = f;
                var p = math.lerp(input.Start, input.End, f);
                closestHit = new RaycastHit { Fraction = f, Position = p, SurfaceNormal = Normal(m_Bodies[i], p, 0f), RigidBodyIndex = i, Entity = m_Bodies[i].Entity,
                    Material = m_Bodies[i].Collider.Value.m_Header.Material };
            }
            return best != float.MaxValue;
        }
        public bool CastRay(RaycastInput input, ref NativeList<RaycastHit> allHits)
        {
            bool any = false;
            for (int i = 0; i < NumBodies; i++)
            {
                if (!Usable(i, input.Filter)) continue;
                var f = March(m_Bodies[i], input.Start, input.End, 0f);
                if (f < 0f) continue;
                var p = math.lerp(input.Start, input.End, f);
                // Material is left at its default in these hits, unlike in the closest-hit
                // overload and in Unity Physics, which fill it in.
                allHits.Add(new RaycastHit { Fraction = f, Position = p, SurfaceNormal = Normal(m_Bodies[i], p, 0f), RigidBodyIndex = i, Entity = m_Bodies[i].Entity });
                any = true;
            }
            return any;
        }

        public unsafe bool CastCollider(ColliderCastInput input) => CastCollider(input, out _);
        public unsafe bool CastCollider(ColliderCastInput input, out ColliderCastHit closestHit)
        {
            closestHit = default;
            if (input.Collider == null) return false;
            // A box or cylinder is swept only as 27 sample points with radius 0, so a thin body
            // can pass between them and the hit can come late, whereas Unity Physics casts the
            // whole shape. Other shape types give no points and never hit.
            var points = input.Collider->SamplePoints(out var radius);
            var filter = input.Collider->Filter;
            float best = float.MaxValue;
            for (int i = 0; i < NumBodies; i++)
            {
                if (!Usable(i, filter)) continue;
                foreach (var lp in points)
                {
                    var offset = math.mul(input.Orientation, lp);
                    var f = March(m_Bodies[i], input.Start + offset, input.End + offset, radius);
                    if (f < 0f || f >= best) continue;
                    best = f;
                    var p = math.lerp(input.Start, input.End, f) + offset;
                    var n = Normal(m_Bodies[i], p, radius);
                    closestHit = new ColliderCastHit { Fraction = f, Position = p - n * radius, SurfaceNormal = n, RigidBodyIndex = i, Entity = m_Bodies[i].Entity,
                        Material = m_Bodies[i].Collider.Value.m_Header.Material };
                }
            }
            return best != float.MaxValue;
        }

        /// <summary>Bodies whose surface is within radius of the point.</summary>
    }

    public struct PhysicsWorld : IDisposable
    {
        public CollisionWorld CollisionWorld;
        public NativeArray<RigidBody> Bodies => CollisionWorld.Bodies;
        public int NumBodies => CollisionWorld.NumBodies;
        public bool CastRay(RaycastInput input, out RaycastHit closestHit) => CollisionWorld.CastRay(input, out closestHit);
        public bool CastCollider(ColliderCastInput input, out ColliderCastHit closestHit) => CollisionWorld.CastCollider(input, out closestHit);
        public void Dispose() => CollisionWorld.Dispose();
    }
}
