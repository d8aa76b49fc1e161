// Stand-in for Unity.Entities.EntityCommandBuffer (+ParallelWriter) and the command buffer systems (Unity Entities 0.51).
// Commands run in the order they were recorded (jobs run at once, in query order, so that is the sort-key order too).
// Entities made by the buffer are deferred (negative index) and remapped at playback, also inside recorded component values.
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;

namespace Unity.Entities
{
    internal sealed class EcbData
    {
        public readonly List<Action<EntityManager, Dictionary<Entity, Entity>>> commands = new List<Action<EntityManager, Dictionary<Entity, Entity>>>();
        public int deferred;
        public bool playedBack, disposed;
    }

    public struct EntityCommandBuffer : IDisposable
    {
        internal EcbData data;
        public EntityCommandBuffer(Allocator label) { data = new EcbData(); }
        /// <summary>
        /// The allocator and the playback policy are ignored, so a buffer made with MultiPlayback
        /// still throws on its second Playback, whereas Unity allows repeated playback under that
        /// policy.
        /// </summary>
        public EntityCommandBuffer(Allocator label, PlaybackPolicy playbackPolicy) : this(label) { }

        public bool IsCreated => data != null && !data.disposed;
        public bool IsEmpty => data.commands.Count == 0;
        public void Dispose() { if (data != null) data.disposed = true; }
        public ParallelWriter AsParallelWriter() => new ParallelWriter { ecb = this };

        void Add(Action<EntityManager, Dictionary<Entity, Entity>> cmd)
        {
            if (data == null || data.disposed) throw new InvalidOperationException("The EntityCommandBuffer has been disposed.");
            data.commands.Add(cmd);
        }
        static Entity Real(Entity e, Dictionary<Entity, Entity> map) => e.Index < 0 ? map.TryGetValue(e, out var r) ? r : throw new InvalidOperationException($"Deferred {e} was not created by this buffer.") : e;
        static T Fix<T>(T value, Dictionary<Entity, Entity> map)
        {
            if (map.Count == 0) return value;
            var paths = EntityStore.EntityFields(typeof(T));
            return paths.Length == 0 ? value : (T)EntityStore.Remap(value, paths, map);
        }
        Entity NewDeferred() => new Entity { Index = -(++data.deferred), Version = 0 };

        public Entity CreateEntity()
        {
            var d = NewDeferred();
            Add((m, map) => map[d] = m.CreateEntity());
            return d;
        }
        public Entity Instantiate(Entity e)
        {
            var d = NewDeferred();
            Add((m, map) => map[d] = m.Instantiate(Real(e, map)));
            return d;
        }
        public void DestroyEntity(Entity e) => Add((m, map) => m.DestroyEntity(Real(e, map)));
        public void AddComponent<T>(Entity e, T component) where T : struct, IComponentData => Add((m, map) => m.AddComponentData(Real(e, map), Fix(component, map)));
        public void AddComponent<T>(Entity e) where T : struct, IComponentData => Add((m, map) => m.AddComponent<T>(Real(e, map)));
        public void AddComponent(Entity e, ComponentType componentType) => Add((m, map) => m.AddComponent(Real(e, map), componentType));
        public void SetComponent<T>(Entity e, T component) where T : struct, IComponentData => Add((m, map) => m.SetComponentData(Real(e, map), Fix(component, map)));
        public void RemoveComponent<T>(Entity e) => Add((m, map) => m.RemoveComponent<T>(Real(e, map)));
        public void RemoveComponent(Entity e, ComponentType componentType) => Add((m, map) => m.RemoveComponent(Real(e, map), componentType));

        public void Playback(EntityManager mgr)
        {
            if (data == null || data.disposed) throw new InvalidOperationException("The EntityCommandBuffer has been disposed.");
            if (data.playedBack) throw new InvalidOperationException("This EntityCommandBuffer has already been played back.");
            data.playedBack = true;
            var map = new Dictionary<Entity, Entity>();
            // A command that throws is logged and the remaining commands still run, whereas in
            // Unity the exception propagates out of Playback.
            foreach (var cmd in data.commands)
                try { cmd(mgr, map); }
                catch (Exception ex) { UnityEngine.Debug.LogException(ex); }
        }

        public struct ParallelWriter
        {
            internal EntityCommandBuffer ecb;
            public Entity CreateEntity(int sortKey) => ecb.CreateEntity();
            public Entity Instantiate(int sortKey, Entity e) => ecb.Instantiate(e);
            public void DestroyEntity(int sortKey, Entity e) => ecb.DestroyEntity(e);
            public void AddComponent<T>(int sortKey, Entity e, T component) where T : struct, IComponentData => ecb.AddComponent(e, component);
            public void AddComponent<T>(int sortKey, Entity e) where T : struct, IComponentData => ecb.AddComponent<T>(e);
            public void AddComponent(int sortKey, Entity e, ComponentType componentType) => ecb.AddComponent(e, componentType);
            public void SetComponent<T>(int sortKey, Entity e, T component) where T : struct, IComponentData => ecb.SetComponent(e, component);
            public void RemoveComponent<T>(int sortKey, Entity e) => ecb.RemoveComponent<T>(e);
            public void RemoveComponent(int sortKey, Entity e, ComponentType componentType) => ecb.RemoveComponent(e, componentType);
        }
    }

    public enum PlaybackPolicy { SinglePlayback, MultiPlayback }

    public abstract class EntityCommandBufferSystem : SystemBase
    {
        readonly List<EntityCommandBuffer> pending = new List<EntityCommandBuffer>();

        public EntityCommandBuffer CreateCommandBuffer()
        {
            var ecb = new EntityCommandBuffer(Allocator.TempJob);
            pending.Add(ecb);
            return ecb;
        }
        /// <summary>
        /// Does nothing, because jobs in these stubs have already finished when they are scheduled,
        /// whereas Unity makes the system complete the given job before it plays the buffers back.
        /// </summary>
        public void AddJobHandleForProducer(JobHandle producerJob) { }

        protected override void OnUpdate()
        {
            var list = pending.ToArray();
            pending.Clear();
            foreach (var ecb in list)
            {
                if (ecb.IsCreated && !ecb.data.playedBack) ecb.Playback(EntityManager);
                ecb.Dispose();
            }
        }
        protected override void OnDestroy() { pending.Clear(); }
    }

    [UpdateInGroup(typeof(InitializationSystemGroup), OrderFirst = true)]
    [UpdateAfter(typeof(UpdateWorldTimeSystem))]
    public class BeginInitializationEntityCommandBufferSystem : EntityCommandBufferSystem { }
    [UpdateInGroup(typeof(InitializationSystemGroup), OrderLast = true)]
    public class EndInitializationEntityCommandBufferSystem : EntityCommandBufferSystem { }
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    public class BeginSimulationEntityCommandBufferSystem : EntityCommandBufferSystem { }
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    public class EndSimulationEntityCommandBufferSystem : EntityCommandBufferSystem { }
    [UpdateInGroup(typeof(PresentationSystemGroup), OrderFirst = true)]
    public class BeginPresentationEntityCommandBufferSystem : EntityCommandBufferSystem { }
}
