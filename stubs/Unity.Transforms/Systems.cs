// Stand-in for the Unity.Transforms systems (Unity Entities 0.51 transforms): ParentSystem keeps Child buffers, then
// LocalToWorld (roots) and LocalToParent (children) are built from Translation/Rotation/Scale/NonUniformScale/CompositeScale,
// then children's LocalToWorld = parent's LocalToWorld * LocalToParent, parents first.
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    public class TransformSystemGroup : ComponentSystemGroup { }

    /// <summary>Adds each entity with a Parent to its parent's Child buffer and drops children that left or died.</summary>
    [UpdateInGroup(typeof(TransformSystemGroup))]
    public class ParentSystem : SystemBase
    {
        EntityQuery children;
        protected override void OnCreate() { children = GetEntityQuery(typeof(Parent)); }
        protected override void OnUpdate()
        {
            var em = EntityManager;
            var want = new Dictionary<Entity, List<Entity>>();
            foreach (var child in children.Entities())
            {
                var parent = em.GetComponentData<Parent>(child).Value;
                if (!em.Exists(parent)) continue;
                if (!want.TryGetValue(parent, out var list)) want[parent] = list = new List<Entity>();
                list.Add(child);
            }
            // Only parents that still have at least one child are visited, so a parent whose last
            // child left keeps its stale Child buffer. Unity's ParentSystem removes that buffer
            // and also tracks PreviousParent, which this stub never adds.
            foreach (var kv in want)
            {
                var buffer = em.HasComponent<Child>(kv.Key) ? em.GetBuffer<Child>(kv.Key) : em.AddBuffer<Child>(kv.Key);
                for (int i = buffer.Length - 1; i >= 0; i--)
                {
                    var c = buffer[i].Value;
                    if (!em.Exists(c) || !em.HasComponent<Parent>(c) || em.GetComponentData<Parent>(c).Value != kv.Key) buffer.RemoveAt(i);
                }
                foreach (var c in kv.Value)
                {
                    bool found = false;
                    for (int i = 0; i < buffer.Length && !found; i++) found = buffer[i].Value == c;
                    if (!found) buffer.Add(new Child { Value = c });
                }
            }
        }
    }

    internal static class TRS
    {
        public static float4x4 Of(EntityManager em, Entity e)
        {
            var t = em.HasComponent<Translation>(e) ? em.GetComponentData<Translation>(e).Value : float3.zero;
            var r = em.HasComponent<Rotation>(e) ? em.GetComponentData<Rotation>(e).Value : quaternion.identity;
            var m = float4x4.TRS(t, r, new float3(1f, 1f, 1f));
            if (em.HasComponent<CompositeScale>(e)) return math.mul(m, em.GetComponentData<CompositeScale>(e).Value);
            if (em.HasComponent<NonUniformScale>(e)) return math.mul(m, float4x4.Scale(em.GetComponentData<NonUniformScale>(e).Value));
            if (em.HasComponent<Scale>(e)) return math.mul(m, float4x4.Scale(em.GetComponentData<Scale>(e).Value));
            return m;
        }
    }

    [UpdateInGroup(typeof(TransformSystemGroup))]
    [UpdateAfter(typeof(ParentSystem))]
    public class TRSToLocalToWorldSystem : SystemBase
    {
        EntityQuery roots;
        protected override void OnCreate()
        {
            roots = GetEntityQuery(new EntityQueryDesc
            {
                All = new ComponentType[] { typeof(LocalToWorld) },
                Any = new ComponentType[] { typeof(Translation), typeof(Rotation), typeof(Scale), typeof(NonUniformScale), typeof(CompositeScale) },
                None = new ComponentType[] { typeof(Parent) },
            });
        }
        protected override void OnUpdate()
        {
            var em = EntityManager;
            foreach (var e in roots.Entities()) em.SetComponentData(e, new LocalToWorld { Value = TRS.Of(em, e) });
        }
    }

    [UpdateInGroup(typeof(TransformSystemGroup))]
    [UpdateAfter(typeof(TRSToLocalToWorldSystem))]
    public class TRSToLocalToParentSystem : SystemBase
    {
        EntityQuery children;
        protected override void OnCreate()
        {
            children = GetEntityQuery(new EntityQueryDesc
            {
                All = new ComponentType[] { typeof(LocalToParent), typeof(Parent) },
                Any = new ComponentType[] { typeof(Translation), typeof(Rotation), typeof(Scale), typeof(NonUniformScale), typeof(CompositeScale) },
            });
        }
        protected override void OnUpdate()
        {
            var em = EntityManager;
            foreach (var e in children.Entities()) em.SetComponentData(e, new LocalToParent { Value = TRS.Of(em, e) });
        }
    }

    [UpdateInGroup(typeof(TransformSystemGroup))]
    [UpdateAfter(typeof(TRSToLocalToParentSystem))]
    public class LocalToParentSystem : SystemBase
    {
        EntityQuery roots;
        protected override void OnCreate()
        {
            roots = GetEntityQuery(new EntityQueryDesc
            {
                All = new ComponentType[] { typeof(LocalToWorld), typeof(Child) },
                None = new ComponentType[] { typeof(Parent) },
            });
        }
        protected override void OnUpdate()
        {
            var em = EntityManager;
            foreach (var root in roots.Entities()) Down(em, root, em.GetComponentData<LocalToWorld>(root).Value, 0);
        }
        static void Down(EntityManager em, Entity parent, float4x4 parentLtw, int depth)
        {
            if (depth > 64 || !em.HasComponent<Child>(parent)) return;
            var children = em.GetBuffer<Child>(parent).ToNativeArray(Unity.Collections.Allocator.Temp);
            foreach (var child in children)
            {
                var c = child.Value;
                if (!em.Exists(c) || !em.HasComponent<LocalToParent>(c) || !em.HasComponent<LocalToWorld>(c)) continue;
                var ltw = math.mul(parentLtw, em.GetComponentData<LocalToParent>(c).Value);
                em.SetComponentData(c, new LocalToWorld { Value = ltw });
                Down(em, c, ltw, depth + 1);
            }
            children.Dispose();
        }
    }
}
