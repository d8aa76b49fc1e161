// Stand-in for Unity.Entities systems (Unity Entities 0.51): ComponentSystemBase, SystemBase, ComponentSystem, groups and their ordering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Jobs;

namespace Unity.Entities
{
    public abstract class ComponentSystemBase
    {
        World world;
        bool previouslyRunning, alwaysUpdate;
        internal readonly List<EntityQuery> queries = new List<EntityQuery>();
        internal readonly List<EntityQuery> required = new List<EntityQuery>();

        public bool Enabled { get; set; } = true;
        public World World => world;
        public EntityManager EntityManager => world.EntityManager;
        public ref TimeData Time => ref world.Time;

        internal void CreateInstance(World w)
        {
            world = w;
            alwaysUpdate = GetType().GetCustomAttribute<AlwaysUpdateSystemAttribute>(true) != null;
            OnBeforeCreateInternal();
            OnCreateForCompiler();
            OnCreate();
        }
        internal void DestroyInstance()
        {
            if (previouslyRunning) { previouslyRunning = false; OnStopRunning(); }
            OnDestroy();
        }
        internal virtual void OnBeforeCreateInternal() { }

        protected virtual void OnCreate() { }
        protected internal virtual void OnCreateForCompiler() { }
        protected virtual void OnStartRunning() { }
        protected virtual void OnStopRunning() { }
        protected virtual void OnDestroy() { }
        internal abstract void UpdateInternal();

        public void Update()
        {
            if (world == null || !world.IsCreated) return;
            if (Enabled && ShouldRunSystem())
            {
                if (!previouslyRunning) { previouslyRunning = true; OnStartRunning(); }
                UpdateInternal();
            }
            else if (previouslyRunning)
            {
                previouslyRunning = false;
                OnStopRunning();
            }
        }

        /// <summary>Unity's rule: AlwaysUpdateSystem runs; else every RequireForUpdate query must match, or else
        /// one of the system's queries must match (a system without queries runs).</summary>
        public bool ShouldRunSystem()
        {
            if (alwaysUpdate) return true;
            if (required.Count > 0) return required.All(q => !q.IsEmpty);
            if (queries.Count == 0) return true;
            return queries.Any(q => !q.IsEmpty);
        }

        // Queries
        internal EntityQuery AddQuery(EntityQuery q)
        {
            var key = q.Key;
            var old = queries.FirstOrDefault(x => x.Key == key);
            if (old != null) return old;
            queries.Add(q);
            return q;
        }
        protected internal EntityQuery GetEntityQuery(params ComponentType[] componentTypes) =>
            AddQuery(new EntityQuery(world.store, QueryDesc.From(componentTypes)));
        protected internal EntityQuery GetEntityQuery(params EntityQueryDesc[] queryDesc) => AddQuery(EntityQuery.FromDescs(world.store, queryDesc));
        public void RequireForUpdate(EntityQuery query) { if (!required.Contains(query)) required.Add(query); }

        // Type handles and lookups
        public ComponentTypeHandle<T> GetComponentTypeHandle<T>(bool isReadOnly = false) where T : struct, IComponentData => new ComponentTypeHandle<T>(isReadOnly);
        /// <summary>
        /// Always gives a default handle here, while Unity returns a handle obtained through the
        /// system's EntityManager.
        /// </summary>
        public EntityTypeHandle GetEntityTypeHandle() => default;
        /// <summary>
        /// isReadOnly is ignored here, while in Unity it marks the lookup read-only for the job
        /// safety system.
        /// </summary>
        public ComponentDataFromEntity<T> GetComponentDataFromEntity<T>(bool isReadOnly = false) where T : struct, IComponentData =>
            new ComponentDataFromEntity<T>(world.store);
    }

    public abstract class SystemBase : ComponentSystemBase
    {
        protected ForEachLambdaJobDescription Entities => new ForEachLambdaJobDescription(this);
        protected JobHandle Dependency { get; set; }
        protected abstract void OnUpdate();
        /// <summary>
        /// Completing Dependency right after OnUpdate means any scheduled work is finished before
        /// the next system runs, whereas Unity passes the handle on to later systems without
        /// completing it.
        /// </summary>
        internal override void UpdateInternal() { OnUpdate(); Dependency.Complete(); }

        public T GetComponent<T>(Entity entity) where T : struct, IComponentData => EntityManager.GetComponentData<T>(entity);
        public void SetComponent<T>(Entity entity, T component) where T : struct, IComponentData => EntityManager.SetComponentData(entity, component);
        public bool HasComponent<T>(Entity entity) where T : struct, IComponentData => EntityManager.HasComponent<T>(entity);
        /// <summary>
        /// isReadOnly is not passed on here, while Unity uses it to mark the buffer read-only.
        /// </summary>
        public DynamicBuffer<T> GetBuffer<T>(Entity entity, bool isReadOnly = false) where T : struct, IBufferElementData => EntityManager.GetBuffer<T>(entity);
    }

    /// <summary>The older main-thread system; its Entities is an EntityQueryBuilder.</summary>
    public abstract class ComponentSystem : ComponentSystemBase
    {
        protected EntityQueryBuilder Entities => new EntityQueryBuilder(this);
        protected abstract void OnUpdate();
        internal override void UpdateInternal() => OnUpdate();
    }

    public class ComponentSystemGroup : SystemBase
    {
        readonly List<ComponentSystemBase> systems = new List<ComponentSystemBase>();
        bool dirty;

        public IReadOnlyList<ComponentSystemBase> Systems { get { SortIfDirty(); return systems; } }
        public void AddSystemToUpdateList(ComponentSystemBase sys)
        {
            if (sys == null || systems.Contains(sys)) return;
            systems.Add(sys);
            dirty = true;
        }
        public void RemoveSystemFromUpdateList(ComponentSystemBase sys) { if (systems.Remove(sys)) dirty = true; }

        protected override void OnUpdate()
        {
            SortIfDirty();
            foreach (var s in systems.ToArray())
            {
                if (!systems.Contains(s)) continue;
                try { s.Update(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
                if (World == null || !World.IsCreated) return;
            }
        }

        void SortIfDirty()
        {
            if (!dirty) return;
            dirty = false;
            var first = new List<ComponentSystemBase>(); var middle = new List<ComponentSystemBase>(); var last = new List<ComponentSystemBase>();
            foreach (var s in systems)
            {
                var a = s.GetType().GetCustomAttributes<UpdateInGroupAttribute>(true).FirstOrDefault();
                (a != null && a.OrderFirst ? first : a != null && a.OrderLast ? last : middle).Add(s);
            }
            systems.Clear();
            systems.AddRange(Sorted(first));
            systems.AddRange(Sorted(middle));
            systems.AddRange(Sorted(last));
        }

        /// <summary>By type name, then moved to honour UpdateBefore/UpdateAfter among the given systems.</summary>
        static List<ComponentSystemBase> Sorted(List<ComponentSystemBase> list)
        {
            list = list.OrderBy(s => s.GetType().FullName, StringComparer.Ordinal).ToList();
            var after = list.ToDictionary(s => s, _ => new HashSet<ComponentSystemBase>()); // s runs after each of these
            foreach (var s in list)
            {
                foreach (var b in s.GetType().GetCustomAttributes<UpdateBeforeAttribute>(true))
                    foreach (var o in list) if (o != s && b.SystemType.IsInstanceOfType(o)) after[o].Add(s);
                foreach (var a in s.GetType().GetCustomAttributes<UpdateAfterAttribute>(true))
                    foreach (var o in list) if (o != s && a.SystemType.IsInstanceOfType(o)) after[s].Add(o);
            }
            var result = new List<ComponentSystemBase>();
            var left = new List<ComponentSystemBase>(list);
            while (left.Count > 0)
            {
                // On a cycle this stub keeps name order, while Unity throws on circular
                // UpdateBefore/UpdateAfter constraints.
                var next = left.FirstOrDefault(s => after[s].All(result.Contains)) ?? left[0]; // a cycle: keep name order
                result.Add(next);
                left.Remove(next);
            }
            return result;
        }
    }

    public class InitializationSystemGroup : ComponentSystemGroup { }
    public class SimulationSystemGroup : ComponentSystemGroup { }
    public class PresentationSystemGroup : ComponentSystemGroup { }

    /// <summary>
    /// This stub's group runs its systems once per frame with the frame's time, while Unity's
    /// FixedStepSimulationSystemGroup runs them at a fixed timestep, which can mean several times
    /// or not at all in one frame.
    /// </summary>
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [UpdateAfter(typeof(BeginSimulationEntityCommandBufferSystem))]
    public class FixedStepSimulationSystemGroup : ComponentSystemGroup
    {
    }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateBefore(typeof(EndSimulationEntityCommandBufferSystem))]
    public class LateSimulationSystemGroup : ComponentSystemGroup { }

    /// <summary>Sets World.Time from UnityEngine.Time each frame.</summary>
    [UpdateInGroup(typeof(InitializationSystemGroup), OrderFirst = true)]
    public class UpdateWorldTimeSystem : SystemBase
    {
        protected override void OnUpdate() => World.SetTime(new TimeData(UnityEngine.Time.time, UnityEngine.Time.deltaTime));
    }
}
