/*
 * Copies each linked GameObject Transform's world position, rotation and local scale into the
 * entity's Translation, Rotation and LocalToWorld. This runs before TRSToLocalToWorldSystem in the
 * transform group. OnUpdate chains two jobs over one query: StashTransforms reads the Transforms
 * into a temporary array, then CopyTransforms writes each entity from the array slot matching its
 * query index. Flags on CopyTRSFromGOComponent pick what is copied. The remaining members build a
 * query, cache component type handles and refresh them before scheduling.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Jobs;
using Unity.Collections;
using NORDEVEX;

namespace Unity.Transforms
{
    [UpdateInGroup(typeof(TransformSystemGroup))]
    [UpdateBefore(typeof(TRSToLocalToWorldSystem))]
    [ExecuteAlways]
    public class CustomCopyTRSFromGOSystem : SystemBase
    {
        /// <summary>
        /// Plain copy of one Transform's values, so the entity job never touches Transform objects.
        /// </summary>
        private struct TransformStash
        {
            public float3 position;
            public quaternion rotation;
            public float3 scale;
        }

        [BurstCompile]
        private struct StashTransforms : IJobParallelForTransform
        {
            public NativeArray<TransformStash> transformStashes;

            /// <summary>
            /// Position and rotation are read in world space, scale as local scale; the slot index
            /// is later read back by entity query index.
            /// </summary>
            public void Execute(int index, TransformAccess transform)
            {
                transformStashes[index] = new TransformStash
                {
                    rotation = transform.rotation,
                    position = transform.position,
                    scale    = transform.localScale,
                };
            }
        }

        [BurstCompile]
        private struct CopyTransforms : IJobEntity, IJobEntityBatchWithIndex
        {
            [ReadOnly] public ComponentTypeHandle<CopyTRSFromGOComponent> __CopyTRSFromGOComponentTypeHandle;
            public ComponentTypeHandle<Translation> __TranslationTypeHandle;
            public ComponentTypeHandle<Rotation> __RotationTypeHandle;
            public ComponentTypeHandle<LocalToWorld> __LocalToWorldTypeHandle;
            /// <summary>
            /// Freed when this job finishes, so OnUpdate never disposes the array itself.
            /// </summary>
            [DeallocateOnJobCompletion] public NativeArray<TransformStash> transformStashes;

            /// <summary>
            /// Each flag acts on its own; with every flag off, the entity's components are left as
            /// they were.
            /// </summary>
            public void Execute([EntityInQueryIndex] int entityInQueryIndex, in CopyTRSFromGOComponent cc, ref Translation trans, ref Rotation rot, ref LocalToWorld localToWorld)
            {
                TransformStash transformStash = transformStashes[entityInQueryIndex];

                if (cc.copyTransform)
                    trans.Value = transformStash.position;
                if (cc.copyRotation)
                    rot.Value = transformStash.rotation;
                if (cc.copyLocalToWorld)
                {
                    // Scale is either the stashed scale or a uniform 1. For example, copyScale true
                    // with position (1,0,0) gives a matrix that scales by the stashed scale and
                    // then moves by 1 on x.
                    localToWorld = new LocalToWorld { Value = float4x4.TRS(transformStash.position, transformStash.rotation, cc.copyScale ? transformStash.scale : new float3(1, 1, 1)) };
                }
            }

            public void Execute(ArchetypeChunk batch, int batchIndex, int indexOfFirstEntityInQuery)
            {
                // Raw pointers to each component array in the chunk; elements are taken by
                // reference, so writes land directly in chunk memory.
                var copyComponents = InternalCompilerInterface.UnsafeGetChunkNativeArrayReadOnlyIntPtr<CopyTRSFromGOComponent>(batch, __CopyTRSFromGOComponentTypeHandle);
                var translations = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<Translation>(batch, __TranslationTypeHandle);
                var rotations = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<Rotation>(batch, __RotationTypeHandle);
                var localToWorlds = InternalCompilerInterface.UnsafeGetChunkNativeArrayIntPtr<LocalToWorld>(batch, __LocalToWorldTypeHandle);

                int count = batch.Count;
                for (int i = 0; i < count; i++)
                {
                    ref CopyTRSFromGOComponent cc = ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<CopyTRSFromGOComponent>(copyComponents, i);
                    ref Translation trans = ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<Translation>(translations, i);
                    ref Rotation rot = ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<Rotation>(rotations, i);
                    ref LocalToWorld localToWorld = ref InternalCompilerInterface.UnsafeGetRefToNativeArrayPtrElement<LocalToWorld>(localToWorlds, i);
                    // For example, the third entity of a chunk whose first entity is query index
                    // 64 reads stash slot 66.
                    Execute(indexOfFirstEntityInQuery + i, in cc, ref trans, ref rot, ref localToWorld);
                }
            }
        }

        /// <summary>
        /// Entities with CopyTRSFromGOComponent, a Transform and writable Translation, Rotation and
        /// LocalToWorld; this query sizes the stash array and drives the copy job.
        /// </summary>
        EntityQuery m_TransformGroup;

        protected override void OnCreate()
        {
            m_TransformGroup = GetEntityQuery(
                ComponentType.ReadOnly(typeof(CopyTRSFromGOComponent)),
                typeof(Transform),
                ComponentType.ReadWrite<Translation>(),
                ComponentType.ReadWrite<Rotation>(),
                ComponentType.ReadWrite<LocalToWorld>()
            );
            // Keeps OnUpdate from running when no entity matches, so no empty stash array is
            // allocated.
            RequireForUpdate(m_TransformGroup);
        }

        protected override void OnUpdate()
        {
            var transformAccessArray = m_TransformGroup.GetTransformAccessArray();

            // One slot per Transform. TempJob memory must be released within a few frames, which
            // DeallocateOnJobCompletion on CopyTransforms handles.
            var stashes = new NativeArray<TransformStash>(transformAccessArray.length, Allocator.TempJob);

            // Chaining through Dependency makes the copy job wait until every stash is written.
            Dependency = new StashTransforms { transformStashes = stashes }.Schedule(transformAccessArray, Dependency);

            Dependency = __ScheduleViaJobEntityBatchIndexExtension_1(new CopyTransforms { transformStashes = stashes }, m_TransformGroup, Dependency);
        }

        EntityQuery __query_0;

        private ComponentTypeHandle<CopyTRSFromGOComponent> __NORDEVEX_CopyTRSFromGOComponent_RO_ComponentTypeHandle;

        private ComponentTypeHandle<Translation> __Unity_Transforms_Translation_RW_ComponentTypeHandle;

        private ComponentTypeHandle<Rotation> __Unity_Transforms_Rotation_RW_ComponentTypeHandle;

        private ComponentTypeHandle<LocalToWorld> __Unity_Transforms_LocalToWorld_RW_ComponentTypeHandle;

        /// <summary>
        /// Builds a query over the same four components with write-group filtering. It fetches the
        /// four type handles once, read-only for CopyTRSFromGOComponent and writable for the rest.
        /// </summary>
        protected override void OnCreateForCompiler()
        {
            base.OnCreateForCompiler();
            __query_0 = GetEntityQuery(new EntityQueryDesc[1] {new EntityQueryDesc
                {
                All = new ComponentType[4]
                    {ComponentType.ReadOnly<CopyTRSFromGOComponent>(), ComponentType.ReadWrite<Translation>(), ComponentType.ReadWrite<Rotation>(), ComponentType.ReadWrite<LocalToWorld>()},
                    Any = new ComponentType[0],
                    None = new ComponentType[0],
                    Options = EntityQueryOptions.FilterWriteGroup
                }});
            __NORDEVEX_CopyTRSFromGOComponent_RO_ComponentTypeHandle = GetComponentTypeHandle<CopyTRSFromGOComponent>(true);
            __Unity_Transforms_Translation_RW_ComponentTypeHandle = GetComponentTypeHandle<Translation>();
            __Unity_Transforms_Rotation_RW_ComponentTypeHandle = GetComponentTypeHandle<Rotation>();
            __Unity_Transforms_LocalToWorld_RW_ComponentTypeHandle = GetComponentTypeHandle<LocalToWorld>();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private JobHandle __ScheduleViaJobEntityBatchIndexExtension_1(CopyTransforms job, EntityQuery entityQuery, JobHandle dependency)
        {
            // Handles are refreshed before each scheduling so they carry the system's current
            // change version and safety state.
            __NORDEVEX_CopyTRSFromGOComponent_RO_ComponentTypeHandle.Update(this);
            __Unity_Transforms_Translation_RW_ComponentTypeHandle.Update(this);
            __Unity_Transforms_Rotation_RW_ComponentTypeHandle.Update(this);
            __Unity_Transforms_LocalToWorld_RW_ComponentTypeHandle.Update(this);
            job.__CopyTRSFromGOComponentTypeHandle = __NORDEVEX_CopyTRSFromGOComponent_RO_ComponentTypeHandle;
            job.__TranslationTypeHandle = __Unity_Transforms_Translation_RW_ComponentTypeHandle;
            job.__RotationTypeHandle = __Unity_Transforms_Rotation_RW_ComponentTypeHandle;
            job.__LocalToWorldTypeHandle = __Unity_Transforms_LocalToWorld_RW_ComponentTypeHandle;

            // Schedules the chunk job over the given query after the incoming dependency and
            // returns its handle for chaining.
            return JobEntityBatchIndexExtensions.Schedule(job, entityQuery, dependency);
        }
    }
}
