// Stand-in for Unity.Entities chunk iteration (Unity Entities 0.51): ArchetypeChunk, type handles, IJobEntityBatchWithIndex and
// its Schedule/Run, ComponentDataFromEntity, and the InternalCompilerInterface members that pasted generator output calls.
// Here every batch holds one entity: GetNativeArray gives a one-element array (the same one on each call within the batch), and
// what the job wrote into it, also through its pointer, is copied back to the entity when the batch's Execute returns.
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Unity.Entities
{
    public struct ComponentTypeHandle<T> where T : struct, IComponentData
    {
        internal readonly bool isReadOnly;
        internal ComponentTypeHandle(bool isReadOnly) { this.isReadOnly = isReadOnly; }
        /// <summary>
        /// Does nothing here, and neither do the Update methods of the two handles below; in Unity,
        /// Update refreshes the handle's version and safety state from the system before
        /// scheduling.
        /// </summary>
        public void Update(SystemBase system) { }
    }

    public struct EntityTypeHandle
    {
        public void Update(SystemBase system) { }
    }

    public struct BufferTypeHandle<T> where T : struct, IBufferElementData
    {
        public void Update(SystemBase system) { }
    }

    internal sealed class ChunkBatch
    {
        public EntityStore store;
        public int entityIndex;
        public readonly Dictionary<Type, object> arrays = new Dictionary<Type, object>();
        public readonly List<Action> flush = new List<Action>();
        readonly HashSet<Type> written = new HashSet<Type>();
        public readonly List<Action> dispose = new List<Action>();

        public NativeArray<T> Get<T>(bool readOnly) where T : struct, IComponentData
        {
            var s = store.Data<T>();
            if (!arrays.TryGetValue(typeof(T), out var o))
            {
                var a = new NativeArray<T>(1, Allocator.Temp);
                a[0] = s.Ref(entityIndex);
                arrays[typeof(T)] = o = a;
                dispose.Add(() => a.Dispose());
            }
            var arr = (NativeArray<T>)o;
            if (!readOnly && written.Add(typeof(T)))
                flush.Add(() => { if (s.Has(entityIndex)) s.Ref(entityIndex) = arr[0]; });
            return arr;
        }
        public void End()
        {
            foreach (var f in flush) f();
            foreach (var d in dispose) d();
        }
    }

    public struct ArchetypeChunk
    {
        internal ChunkBatch batch;
        public int Count => batch == null ? 0 : 1;
        public bool Has<T>(ComponentTypeHandle<T> typeHandle) where T : struct, IComponentData => batch.store.TryStore(typeof(T))?.Has(batch.entityIndex) == true;
        public bool Has<T>(BufferTypeHandle<T> typeHandle) where T : struct, IBufferElementData => batch.store.TryStore(typeof(T))?.Has(batch.entityIndex) == true;
        public NativeArray<T> GetNativeArray<T>(ComponentTypeHandle<T> typeHandle) where T : struct, IComponentData
        {
            if (!Has(typeHandle)) return default;
            return batch.Get<T>(typeHandle.isReadOnly);
        }
        public NativeArray<Entity> GetNativeArray(EntityTypeHandle typeHandle)
        {
            if (!batch.arrays.TryGetValue(typeof(Entity), out var o))
            {
                var a = new NativeArray<Entity>(1, Allocator.Temp);
                a[0] = batch.store.EntityAt(batch.entityIndex);
                batch.arrays[typeof(Entity)] = o = a;
                batch.dispose.Add(() => a.Dispose());
            }
            return (NativeArray<Entity>)o;
        }
    }

    public interface IJobEntityBatchWithIndex
    {
        void Execute(ArchetypeChunk batchInChunk, int batchIndex, int indexOfFirstEntityInQuery);
    }

    /// <summary>Marker of jobs that Unity's generator expands; the pasted expansion in the game does the work.</summary>
    public interface IJobEntity { }

    public static class JobEntityBatchIndexExtensions
    {
        /// <summary>
        /// Runs the job at once on the calling thread and ignores dependsOn. The returned default
        /// JobHandle waits on nothing, whereas Unity queues the job for worker threads behind
        /// dependsOn.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, EntityQuery query, JobHandle dependsOn = default) where T : struct, IJobEntityBatchWithIndex
        {
            Run(jobData, query);
            return default;
        }
        public static JobHandle ScheduleParallel<T>(this T jobData, EntityQuery query, JobHandle dependsOn = default) where T : struct, IJobEntityBatchWithIndex
            => Schedule(jobData, query, dependsOn);
        /// <summary>
        /// batchesPerChunk is ignored as well, since each batch here always holds one entity.
        /// </summary>
        public static JobHandle ScheduleParallel<T>(this T jobData, EntityQuery query, int batchesPerChunk, JobHandle dependsOn = default) where T : struct, IJobEntityBatchWithIndex
            => Schedule(jobData, query, dependsOn);

        public static void Run<T>(this T jobData, EntityQuery query) where T : struct, IJobEntityBatchWithIndex
        {
            var matched = query.Match();
            for (int i = 0; i < matched.Length; i++)
            {
                if (!query.store.Exists(query.store.EntityAt(matched[i]))) continue;
                var batch = new ChunkBatch { store = query.store, entityIndex = matched[i] };
                try { jobData.Execute(new ArchetypeChunk { batch = batch }, i, i); }
                finally { batch.End(); }
            }
        }
    }

    public static unsafe class InternalCompilerInterface
    {
        public static IntPtr UnsafeGetChunkNativeArrayIntPtr<T>(ArchetypeChunk chunk, ComponentTypeHandle<T> typeHandle) where T : struct, IComponentData =>
            (IntPtr)chunk.GetNativeArray(typeHandle).GetUnsafePtr();
        public static IntPtr UnsafeGetChunkNativeArrayReadOnlyIntPtr<T>(ArchetypeChunk chunk, ComponentTypeHandle<T> typeHandle) where T : struct, IComponentData =>
            (IntPtr)chunk.GetNativeArray(typeHandle).GetUnsafeReadOnlyPtr();
        public static ref T UnsafeGetRefToNativeArrayPtrElement<T>(IntPtr nativeArrayPtr, int elementIndex) where T : struct =>
            ref UnsafeUtility.ArrayElementAsRef<T>((void*)nativeArrayPtr, elementIndex);
    }

    public struct ComponentDataFromEntity<T> where T : struct, IComponentData
    {
        readonly EntityStore store;
        internal ComponentDataFromEntity(EntityStore store) { this.store = store; }
        public bool HasComponent(Entity entity) => store.Has(entity, typeof(T));
        public bool TryGetComponent(Entity entity, out T componentData)
        {
            if (HasComponent(entity)) { componentData = store.Data<T>().Ref(entity.Index); return true; }
            componentData = default;
            return false;
        }
        public T this[Entity entity]
        {
            get { store.Check(entity); if (!HasComponent(entity)) throw new ArgumentException($"{entity} has no {typeof(T).Name}."); return store.Data<T>().Ref(entity.Index); }
            set { store.Check(entity); if (!HasComponent(entity)) throw new ArgumentException($"{entity} has no {typeof(T).Name}."); store.Data<T>().Ref(entity.Index) = value; }
        }
    }
}
