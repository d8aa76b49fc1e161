// Stand-in for Unity.Physics.Systems (Unity Physics 0.51): BuildPhysicsWorld collects the bodies, StepPhysicsWorld integrates
// velocities (gravity on dynamic bodies, damping) into Translation/Rotation; a falling dynamic body comes to rest on the first
// static collider (one with no velocity) below it; there is no other contact solving.
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace Unity.Physics.Systems
{
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [AlwaysUpdateSystem]
    public class BuildPhysicsWorld : SystemBase
    {
        public PhysicsWorld PhysicsWorld;
        EntityQuery bodies;
        public EntityQuery DynamicEntityGroup { get; private set; }

        protected override void OnCreate()
        {
            bodies = GetEntityQuery(typeof(PhysicsCollider));
            DynamicEntityGroup = GetEntityQuery(typeof(PhysicsVelocity), typeof(Translation), typeof(Rotation));
        }
        protected override void OnDestroy() => PhysicsWorld.Dispose();

        protected override void OnUpdate()
        {
            var em = EntityManager;
            var list = new List<RigidBody>();
            foreach (var e in bodies.Entities())
            {
                var collider = em.GetComponentData<PhysicsCollider>(e).Value;
                if (!collider.IsCreated) continue;
                float3 pos; quaternion rot;
                if (em.HasComponent<Translation>(e) && !em.HasComponent<Parent>(e))
                {
                    pos = em.GetComponentData<Translation>(e).Value;
                    rot = em.HasComponent<Rotation>(e) ? em.GetComponentData<Rotation>(e).Value : quaternion.identity;
                }
                else if (em.HasComponent<LocalToWorld>(e))
                {
                    var m = em.GetComponentData<LocalToWorld>(e).Value;
                    pos = m.c3.xyz;
                    rot = quaternion.LookRotationSafe(m.c2.xyz, m.c1.xyz);
                }
                else { pos = float3.zero; rot = quaternion.identity; }
                var scale = em.HasComponent<Scale>(e) ? em.GetComponentData<Scale>(e).Value : 1f;
                list.Add(new RigidBody { Collider = collider, Entity = e, Position = pos, Rotation = rot, Scale = scale });
            }
            PhysicsWorld.Dispose();
            PhysicsWorld.CollisionWorld.m_Bodies = new NativeArray<RigidBody>(list.ToArray(), Allocator.Persistent);
        }
    }

    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateAfter(typeof(BuildPhysicsWorld))]
    public class StepPhysicsWorld : SystemBase
    {
        /// <summary>
        /// Gravity is fixed here. Unity Physics takes it from a PhysicsStep singleton when there is
        /// one, and uses (0, -9.81, 0) only when there is none.
        /// </summary>
        public static readonly float3 Gravity = new float3(0f, -9.81f, 0f);
        EntityQuery moving;
        protected override void OnCreate() { moving = GetEntityQuery(typeof(PhysicsVelocity), typeof(Translation)); }
        protected override void OnUpdate()
        {
            var em = EntityManager;
            float dt = Time.DeltaTime;
            foreach (var e in moving.Entities())
            {
                var v = em.GetComponentData<PhysicsVelocity>(e);
                bool dynamic = em.HasComponent<PhysicsMass>(e) && em.GetComponentData<PhysicsMass>(e).InverseMass > 0f;
                if (dynamic)
                {
                    float g = em.HasComponent<PhysicsGravityFactor>(e) ? em.GetComponentData<PhysicsGravityFactor>(e).Value : 1f;
                    v.Linear += Gravity * g * dt;
                    if (em.HasComponent<PhysicsDamping>(e))
                    {
                        var d = em.GetComponentData<PhysicsDamping>(e);
                        v.Linear *= math.clamp(1f - d.Linear * dt, 0f, 1f);
                        v.Angular *= math.clamp(1f - d.Angular * dt, 0f, 1f);
                    }
                    em.SetComponentData(e, v);
                }
                var t = em.GetComponentData<Translation>(e);
                var next = t.Value + v.Linear * dt;
                if (dynamic && v.Linear.y < 0f && Ground(em, t.Value, next, out var ground))
                {
                    next = ground;
                    v.Linear.y = 0f;
                    em.SetComponentData(e, v);
                }
                t.Value = next;
                em.SetComponentData(e, t);
                if (em.HasComponent<Rotation>(e) && math.lengthsq(v.Angular) > 0f)
                {
                    var r = em.GetComponentData<Rotation>(e);
                    var angle = math.length(v.Angular) * dt;
                    var delta = quaternion.AxisAngle(math.normalize(v.Angular), angle);
                    r.Value = math.normalize(math.mul(r.Value, delta)); // angular velocity is in body space
                    em.SetComponentData(e, r);
                }
            }
        }

        bool Ground(EntityManager em, float3 from, float3 to, out float3 point)
        {
            point = to;
            var hits = new NativeList<RaycastHit>(4, Allocator.Temp);
            var world = World.GetOrCreateSystem<BuildPhysicsWorld>().PhysicsWorld.CollisionWorld;
            world.CastRay(new RaycastInput { Start = from, End = to, Filter = CollisionFilter.Default }, ref hits);
            var best = float.MaxValue;
            foreach (var hit in hits)
            {
                if (hit.Fraction >= best || em.HasComponent<PhysicsVelocity>(hit.Entity)
                    || world.Bodies[hit.RigidBodyIndex].Collider.Value.m_Header.Material.CollisionResponse == CollisionResponsePolicy.RaiseTriggerEvents) continue;
                best = hit.Fraction;
                point = hit.Position;
            }
            hits.Dispose();
            return best != float.MaxValue;
        }
    }

    /// <summary>
    /// The body is empty here. In Unity Physics this system writes the simulated positions and
    /// velocities back to the entities; in this stub StepPhysicsWorld already writes Translation,
    /// Rotation and PhysicsVelocity itself.
    /// </summary>
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateAfter(typeof(StepPhysicsWorld))]
    public class ExportPhysicsWorld : SystemBase { protected override void OnUpdate() { } }

    /// <summary>
    /// The body is empty here. In Unity Physics this system completes the frame's outstanding
    /// physics jobs; this stub schedules no jobs.
    /// </summary>
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateAfter(typeof(ExportPhysicsWorld))]
    public class EndFramePhysicsSystem : SystemBase { protected override void OnUpdate() { } }
}
