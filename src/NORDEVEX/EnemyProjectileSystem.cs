/*
 * Moves enemy projectiles each frame in a parallel ECS job, tests them against the hero, and
 * applies the results on the main thread. The job flies each projectile along a cubic Bezier or a
 * straight, optionally homing path, and destroys it at the level bound or when it is too far from
 * the hero. On a hit, the job appends damage and debuff records to two persistent lists and queues
 * prop-spawn commands. HandleJobComplete, registered with TaskMasterSystem under the job's handle,
 * turns those records into one AddDamage call and movement-blocking calls, then drains the command
 * queue, which also carries commands that pin a projectile to its host enemy. Nothing runs until
 * Resolve has fetched the game services; OnCreate allocates the native containers and OnDestroy
 * disposes them.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public partial class EnemyProjectileSystem : SystemBase, IDynamicResolveSystem
    {
        /// <summary>
        /// One hit record per projectile per frame. Equality compares only id, so List.Contains in
        /// HandleJobComplete treats two hits with the same id as one, whatever their damage;
        /// oneShot is stored as 1 or 0.
        /// </summary>
        struct EntityDamageInfo : IEquatable<EntityDamageInfo>
        {
            public int id;
            public int oneShot;
            public float damage;

            public EntityDamageInfo(int id, float damage, int oneShot)
            {
                this.id = id;
                this.damage = damage;
                this.oneShot = oneShot;
            }

            public bool Equals(EntityDamageInfo other)
            {
                return id == other.id;
            }
        }

        /// <summary>
        /// Orders by descending damage, so damages 3, 8, 5 sort as 8, 5, 3. Equal damages compare
        /// as 0, so their relative order after sorting is not fixed.
        /// </summary>
        struct EntityDamageInfoComparer : IComparer<EntityDamageInfo>
        {
            public int Compare(EntityDamageInfo a, EntityDamageInfo b)
            {
                if (a.damage < b.damage) return 1;
                if (a.damage > b.damage) return -1;
                return 0;
            }
        }

        /// <summary>
        /// Serves only as the second type key for SharedStatic.GetOrCreate.
        /// </summary>
        private class Float3FieldKey { }

        /// <summary>
        /// A float3 in SharedStatic storage, which Burst code can read as well as managed code;
        /// HandleJobComplete writes the hero position here just before it reports damage.
        /// </summary>
        static readonly SharedStatic<float3> DamageBlockPosition =
            SharedStatic<float3>.GetOrCreate<EnemyProjectileSystem, Float3FieldKey>();

        private IHeroPositionProvider _positionProvider;
        private IGameStateProvider    _gameStateProvider;
        private IHeroSystemStat       _statProvider;
        private ICharacterActor       _characterActor;
        ILevelLayoutProvider _levelLayoutProvider;
        private IDOTweenECSCleaner    _doTweenEcsCleaner;
        private ITrapManager          _trapManager;
        EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        TaskMasterSystem                       _taskMasterSystem;
        BlobAssetStore                         _blobAssetStore;
        NativeQueue<AbilityCommand>            _commandQueue;

        /// <summary>
        /// Horizontal (xz) distance from the hero beyond which a projectile is destroyed, unless it
        /// sets notCleanByDist.
        /// </summary>
        const float cleanDistance = 24.0f;
        /// <summary>
        /// Cooldown in seconds, used both as each projectile's gap between hits and as the
        /// main-thread gap between damage reports.
        /// </summary>
        const float hitTimer      = 0.25f;
        /// <summary>
        /// Time.time before which HandleJobComplete reports no damage.
        /// </summary>
        private double timeTriggerAddDamage;
        /// <summary>
        /// Filled by the job through AddNoResize, read in HandleJobComplete, and cleared at the
        /// start of the next OnUpdate.
        /// </summary>
        NativeList<EntityDamageInfo> _damageCollector;

        /// <summary>
        /// value carries the hitting projectile's radius and position its position at the hit.
        /// </summary>
        struct DebuffInfo
        {
            public DebuffID debuffID;
            public float    value;
            public float3   position;
        }

        NativeList<DebuffInfo>                       _debuffCollector;
        /// <summary>
        /// Entities converted from prop prefabs, keyed by (int)EntityPropID; built once in OnCreate
        /// and only read inside the job.
        /// </summary>
        [ReadOnly] private NativeParallelHashMap<int, Entity> _entityBreakPropHashMap;

        bool _resolved;
        /// <summary>
        /// Makes OnUpdate return at once until Resolve runs again; the services fetched earlier
        /// stay assigned.
        /// </summary>
        public   void UnResolve()
        {
            this._resolved = false;
        }
        /// <summary>
        /// Fetches the seven services from CoreLifetimeScope.SharedContainer; this must happen
        /// before OnUpdate does any work, because every service is used there or in
        /// HandleJobComplete.
        /// </summary>
        public void Resolve()
        {
            this._positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            this._statProvider     = CoreLifetimeScope.SharedContainer.Resolve<IHeroSystemStat>();
            this._gameStateProvider     = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            this._characterActor     = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            this._levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            this._doTweenEcsCleaner     = CoreLifetimeScope.SharedContainer.Resolve<IDOTweenECSCleaner>();
            this._trapManager = CoreLifetimeScope.SharedContainer.Resolve<ITrapManager>();
            this._resolved         = true;
        }

        protected override void OnUpdate()
        {
            if (!this._resolved) return;
            // smoothDeltaTime drives every countdown and every movement step in the job below.
            float deltaTime = UnityEngine.Time.smoothDeltaTime;

            EntityCommandBuffer        ecb             = _endSimCmdBufferSystem.CreateCommandBuffer();
            EntityCommandBuffer.ParallelWriter ecbParallel = ecb.AsParallelWriter();

            // Hero position and flags are read once here, because the job cannot call managed
            // interfaces; every projectile this frame tests against this snapshot.
            var targetPos    = _positionProvider.TargetPosition3;
            var targetForwardPos = _positionProvider.GetTargetForward();
            var cleanDist    = cleanDistance;
            var isHeroDead   = _statProvider.IsHeroDead;

            EntityQuery query = GetEntityQuery(typeof(EnemyProjectileComponent));

            int numEntity  = query.CalculateEntityCount();
            // The rect packs the origin in xy and the size in zw; for example, (-10, -20, 20, 40)
            // gives min (-10, -20) and max (10, 20).
            float4 levelLayoutBoundOrigin = this._levelLayoutProvider.GetLevelLayoutRect();
            LevelLayoutBound  levelLayoutBound = new LevelLayoutBound{ min = levelLayoutBoundOrigin.xy, max = levelLayoutBoundOrigin.xy + levelLayoutBoundOrigin.zw };
            // Each projectile adds at most one damage and one debuff record per frame, so a
            // capacity of at least the entity count keeps AddNoResize in the parallel job within
            // bounds. Capacity only grows.
            if (numEntity > _damageCollector.Capacity) _damageCollector.Capacity = numEntity;
            if (numEntity > _debuffCollector.Capacity) _debuffCollector.Capacity = numEntity;
            // Clearing here drops last frame's records, which HandleJobComplete has already read
            // after the previous job.
            _damageCollector.Clear();
            _debuffCollector.Clear();

            var damageCollectorParallel = _damageCollector.AsParallelWriter();
            var debuffParallel = _debuffCollector.AsParallelWriter();
            var entityBreakProp = _entityBreakPropHashMap;
            var isEndOfLevel = _gameStateProvider.IsEndOfLevelState;
            // At end of level, tweens registered with the cleaner, such as those from
            // FadeProjectile, are handled before the job runs.
            if (isEndOfLevel) _doTweenEcsCleaner.HandleCleanTween();
            var entityAnchorGroup = GetComponentDataFromEntity<EntityAnchorComponent>(true);
            var commandQueue = _commandQueue.AsParallelWriter();
            Entities
                .ForEach((
                    Entity                      en,
                    int                         entityInQueryIndex,
                    ref EnemyProjectileComponent enemyRef,
                    ref Translation             trans,
                    ref Rotation                rot) =>
                {
                    // discard is set below when destruction is queued; destroy is set by
                    // FadeProjectile's delayed callback. Either flag ends all further processing
                    // of the projectile.
                    if (enemyRef.discard || enemyRef.destroy) return;
                    // The frame on which delay drops to zero or below still returns. With delay
                    // 0.05 and 0.02-second frames it goes 0.03, 0.01, -0.01, and motion starts on
                    // the fourth frame.
                    if (enemyRef.delay > 0f)
                    {
                        enemyRef.delay -= deltaTime;
                        return;
                    }

                    // Flight: along the cubic Bezier over totalFlyTime, or straight along
                    // direction at speed, turning toward the hero when homing.
                    if (enemyRef.bezier && enemyRef.totalFlyTime > 0f)
                    {
                        // t advances by deltaTime / totalFlyTime and stops at 1, where the curve
                        // ends on targetPosition. With totalFlyTime 2 and deltaTime 0.02 that is
                        // 0.01 per frame, or 100 frames. A totalFlyTime of zero or less sends a
                        // Bezier projectile to the straight branch instead.
                        enemyRef.t = math.min(1f, enemyRef.t + deltaTime / enemyRef.totalFlyTime);
                        trans.Value = CalculateCubicBezierPoint(enemyRef.t, enemyRef.startPosition, enemyRef.p2, enemyRef.p3, enemyRef.targetPosition);
                    }
                    else if (!enemyRef.isSyncWithHost)
                    {
                        // Projectiles with isSyncWithHost skip this whole block;
                        // SyncProjectilePositionWithEnemyHost positions them on the main thread
                        // instead.
                        if (enemyRef.homing)
                        {
                            // Homing waits out delayHoming. After that, a homingDistance of zero
                            // or less means no range limit; otherwise turning happens only within
                            // homingDistance of homingSourcePosition.
                            if (enemyRef.delayHoming > 0f) enemyRef.delayHoming -= deltaTime;
                            else if (enemyRef.homingDistance <= 0f || math.distance(trans.Value, enemyRef.homingSourcePosition) <= enemyRef.homingDistance)
                            {
                                // The heading to the hero is flattened to y = 0. When the
                                // projectile sits on the hero, it falls back to the current
                                // direction.
                                var toHero = math.normalizesafe(new float3(targetPos.x - trans.Value.x, 0f, targetPos.z - trans.Value.z), enemyRef.direction);
                                // Turns by the fraction saturate(homingStrength.x * dt): strength
                                // 5 with dt 0.02 moves 10% toward the hero each frame, and a
                                // product of 1 or more snaps straight to the hero. If the lerp
                                // cancels to zero on opposite headings, the direction becomes
                                // toHero.
                                enemyRef.direction = math.normalizesafe(math.lerp(enemyRef.direction, toHero, math.saturate(enemyRef.homingStrength.x * deltaTime)), toHero);
                            }
                        }
                        var step = enemyRef.direction * enemyRef.speed * deltaTime;
                        // Snaps onto targetPosition when the remaining distance is no more than
                        // this frame's step, so the projectile stops there instead of
                        // overshooting. For example, 0.3 left with a step of 0.5 places it exactly
                        // on the target.
                        if (enemyRef.isStopOnTargetPosition && math.distance(trans.Value, enemyRef.targetPosition) <= math.length(step))
                            trans.Value = enemyRef.targetPosition;
                        else
                            trans.Value += step;
                        // A zero direction is skipped and keeps the last rotation, since
                        // LookRotationSafe needs a usable forward.
                        if (enemyRef.controlRotate && math.lengthsq(enemyRef.direction) > 0f)
                            rot.Value = quaternion.LookRotationSafe(enemyRef.direction, math.up());
                    }

                    // Level bound: clamp, or discard the projectile on reaching it.
                    if (!levelLayoutBound.Contains(trans.Value))
                    {
                        // discardOnHitBound takes priority over clamping. With neither option set,
                        // the projectile keeps flying outside the bound.
                        if (enemyRef.discardOnHitBound)
                        {
                            enemyRef.discard = true;
                            ecbParallel.DestroyEntity(entityInQueryIndex, en);
                            return;
                        }
                        if (enemyRef.clampProjectileInBound) trans.Value = levelLayoutBound.Clamp(trans.Value);
                    }

                    // Only xz counts here: with the hero at the origin and the projectile at (20,
                    // y, 20), the distance is about 28.3, above 24, so it is destroyed.
                    if (!enemyRef.notCleanByDist && math.distance(trans.Value.xz, targetPos.xz) > cleanDist)
                    {
                        enemyRef.discard = true;
                        ecbParallel.DestroyEntity(entityInQueryIndex, en);
                        return;
                    }

                    // Hit test against the hero on the ground plane (and in height when asked).
                    enemyRef.hitTimer -= deltaTime;
                    // hitTimer counts down every frame, even while the hero is dead. A projectile
                    // can hit only once hitTimer is at or below zero, and after a hit it waits
                    // 0.25 s before it can hit again.
                    if (isHeroDead || enemyRef.hitTimer > 0f) return;
                    // With radius 1.5, a horizontal offset of (1, 1) gives about 1.41, which is in
                    // range; with checkHeight set, y must also be at or below height.
                    var inRange = math.distance(trans.Value.xz, targetPos.xz) <= enemyRef.radius
                                  && (!enemyRef.checkHeight || trans.Value.y <= enemyRef.height);
                    if (!inRange) return;
                    enemyRef.isCollided = true;
                    enemyRef.hitTimer = hitTimer;
                    // A hit with zero damage records nothing here but still sets isCollided and
                    // can still add a debuff, spawn a prop or be destroyed.
                    if (enemyRef.damage > 0f)
                        damageCollectorParallel.AddNoResize(new EntityDamageInfo(enemyRef.id, enemyRef.damage, enemyRef.oneShot ? 1 : 0));
                    // ProcessBlockMovementDebuff later passes this radius and position to
                    // DenyHeroMovementSpace.
                    if (enemyRef.debuffID != DebuffID.None)
                        debuffParallel.AddNoResize(new DebuffInfo { debuffID = enemyRef.debuffID, value = enemyRef.radius, position = trans.Value });
                    // ContainsKey guards the indexer, so an id without a converted prefab spawns
                    // nothing. SpawnPropOnProjectileHit reads value.x as damage and value.y as
                    // radius.
                    if (enemyRef.birthPropID != EntityPropID.None && entityBreakProp.ContainsKey((int)enemyRef.birthPropID))
                    {
                        commandQueue.Enqueue(new AbilityCommand
                        {
                            commandType = AbilityCommand.AbilityCommandID.SpawnPropOnHit,
                            entity = entityBreakProp[(int)enemyRef.birthPropID],
                            position = trans.Value,
                            rotation = rot.Value,
                            value = new float4(enemyRef.birthPropDamage, enemyRef.radius, 0f, 0f)
                        });
                    }
                    // oneShot projectiles are destroyed on their first hit, like destroyOnHit
                    // ones; all others stay and may hit again after the cooldown.
                    if (enemyRef.destroyOnHit || enemyRef.oneShot)
                    {
                        enemyRef.discard = true;
                        ecbParallel.DestroyEntity(entityInQueryIndex, en);
                    }
                })
                .WithName("EnemyProjectileSystem_LambdaJob_0")
                .ScheduleParallel();

            // The command buffer system waits on this handle before it plays back the
            // DestroyEntity commands.
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
            // Registers HandleJobComplete with TaskMasterSystem under this job's handle; it
            // consumes the lists and the queue that the job filled.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        protected override void OnCreate()
        {
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            // Kept for the system's lifetime to back the conversion settings below; disposed in
            // OnDestroy.
            _blobAssetStore = new BlobAssetStore();
            _commandQueue = new NativeQueue<AbilityCommand>(Allocator.Persistent);
            // Initial capacity is 16; OnUpdate grows both lists to the projectile count as needed.
            _damageCollector = new NativeList<EntityDamageInfo>(16, Allocator.Persistent);
            _debuffCollector = new NativeList<DebuffInfo>(16, Allocator.Persistent);
            // Props spawned where a projectile hits, converted once and keyed by prop id.
            _entityBreakPropHashMap = new NativeParallelHashMap<int, Entity>(16, Allocator.Persistent);
            // A missing manifest, or one without props, leaves the map empty, so hits spawn no
            // props.
            var entityPropManifest = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");
            if (entityPropManifest != null && entityPropManifest.props != null)
            {
                var settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);
                foreach (var prop in entityPropManifest.props)
                {
                    // Null prefabs are skipped, and for a duplicate prop id the first entry is
                    // kept.
                    if (prop.prefab == null || _entityBreakPropHashMap.ContainsKey((int)prop.propID)) continue;
                    // The converted entity lives in the default world and is what
                    // SpawnPropOnProjectileHit instantiates.
                    _entityBreakPropHashMap.Add((int)prop.propID, GameObjectConversionUtility.ConvertGameObjectHierarchy(prop.prefab, settings));
                }
            }
        }

        /// <summary>
        /// Main thread, after the projectile job: the hero takes the hits (one per projectile id,
        /// the strongest first, at most once per hitTimer), movement-blocking debuffs are applied,
        /// and the queued commands run.
        /// </summary>
        void HandleJobComplete()
        {
            var entityManager = EntityManager;
            var now = UnityEngine.Time.time;
            // Three gates: at least one hit this frame, the cooldown passed, and the hero alive.
            // Hits collected while a gate is closed are never reported; the next OnUpdate clears
            // them.
            if (_damageCollector.Length > 0 && now >= timeTriggerAddDamage && !_statProvider.IsHeroDead)
            {
                // Copies the records into a managed list so they can be sorted and checked with
                // Contains.
                var hits = new List<EntityDamageInfo>();
                foreach (var info in _damageCollector) hits.Add(info);
                // Sorting before the Contains check keeps the strongest hit per id. For example,
                // (id1, 5), (id1, 8), (id2, 3) sorts to 8, 5, 3 and keeps id1 at 8 and id2 at 3,
                // giving a total of 11 and a count of 2.
                hits.Sort(new EntityDamageInfoComparer());
                var counted = new List<EntityDamageInfo>();
                foreach (var info in hits)
                {
                    if (!counted.Contains(info)) counted.Add(info);
                }
                var total = 0f;
                foreach (var info in counted) total += info.damage;
                DamageBlockPosition.Data = _positionProvider.TargetPosition3;
                // Reports the summed damage and the number of distinct projectile ids.
                _gameStateProvider.AddDamage(total, counted.Count, _positionProvider.GetTargetPosition());
                // The next report can come no sooner than 0.25 s later.
                timeTriggerAddDamage = now + hitTimer;
            }
            // Runs on every call, whether or not damage passed its gates.
            ProcessBlockMovementDebuff();

            // Drains the whole queue each call. Commands enqueued from parallel job threads have
            // no fixed order among themselves.
            while (_commandQueue.TryDequeue(out var command))
            {
                switch (command.commandType)
                {
                    case AbilityCommand.AbilityCommandID.SpawnPropOnHit:
                        SpawnPropOnProjectileHit(command, entityManager);
                        break;
                    // Both sync command ids share one handler.
                    case AbilityCommand.AbilityCommandID.SyncAndTrackWithEntityHost:
                    case AbilityCommand.AbilityCommandID.SyncWithEntityHost:
                        SyncProjectilePositionWithEnemyHost(command, entityManager);
                        break;
                }
            }
        }

        /// <summary>
        /// Disposes each container allocated in OnCreate.
        /// </summary>
        protected override void OnDestroy()
        {
            _damageCollector.Dispose();
            _debuffCollector.Dispose();
            _entityBreakPropHashMap.Dispose();
            _blobAssetStore.Dispose();
            _commandQueue.Dispose();
        }

        /// <summary>
        /// Only B_Mov debuffs act here; every other debuff id is ignored.
        /// </summary>
        void ProcessBlockMovementDebuff()
        {
            foreach (var debuffInfo in _debuffCollector)
            {
                if (debuffInfo.debuffID == DebuffID.B_Mov)
                    _characterActor.DenyHeroMovementSpace(debuffInfo.position, debuffInfo.value);
            }
        }
        /// <summary>
        /// entity is the projectile and additionalEntity its host. Sync ends when the projectile
        /// lacks EntitySyncHostCompnent, when the host no longer exists, or when a helper clears
        /// isSync. Once isSyncWithHost is false, the job moves the projectile by its own direction
        /// and speed again.
        /// </summary>
        void SyncProjectilePositionWithEnemyHost(AbilityCommand entityCmd, EntityManager entityManager)
        {
            if (!entityManager.HasComponent<EnemyProjectileComponent>(entityCmd.entity))
                return;

            if (!entityManager.Exists(entityCmd.entity)) return;
            
            var enemyComponent = entityManager.GetComponentData<EnemyProjectileComponent>(entityCmd.entity);
            // LifeTimeComponent is read unconditionally, so the projectile must have it.
            var lifeTime = entityManager.GetComponentData<LifeTimeComponent>(entityCmd.entity); 
            
            if (!entityManager.HasComponent<EntitySyncHostCompnent>(entityCmd.entity))
            {
                enemyComponent.isSyncWithHost = false;
                entityManager.SetComponentData(entityCmd.entity, enemyComponent);
                return;
            }

            var sync = entityManager.GetComponentData<EntitySyncHostCompnent>(entityCmd.entity);
            // isSync starts out true each call; the helpers set it to false to end the sync.
            sync.isSync = true;
            bool stopSfx = false;
            bool cleanParticle = false;
            
            // When the host is gone, effects are cleaned at once per the component's flags, but
            // unlike the helper-ended path the lifetime is not shortened.
            if (!entityManager.Exists(entityCmd.additionalEntity))
            {
                if (sync.cleanParticleSystem) CleanEntityParticle(entityManager, entityCmd.entity, sync.cleanMode);
                if (sync.hasSfx) StopProjectileAudio(entityManager, entityCmd.entity);
               
                enemyComponent.isSyncWithHost = false;
                entityManager.SetComponentData(entityCmd.entity, enemyComponent);
                return;
            }
            
            var hostTrans = entityManager.GetComponentData<Translation>(entityCmd.additionalEntity);
            var hostRot = entityManager.GetComponentData<Rotation>(entityCmd.additionalEntity);
            if (sync.syncWithAnchor)
            {
                SyncEntityWithAnchor(entityManager, entityCmd.entity, entityCmd.additionalEntity, ref sync, ref stopSfx, ref cleanParticle, hostRot.Value, hostTrans.Value);
            }
            else
            {
                SyncEntityWithEntityHost(entityManager, entityCmd.entity, entityCmd.additionalEntity, ref sync, ref stopSfx, ref cleanParticle, hostRot.Value, hostTrans.Value);
            }

            // A helper ending the sync makes cleanup follow the component's hasSfx and
            // cleanParticleSystem flags.
            if (!sync.isSync)
            {
                stopSfx = sync.hasSfx;
                cleanParticle = sync.cleanParticleSystem;
            }

            if (cleanParticle)
                CleanEntityParticle(entityManager, entityCmd.entity, sync.cleanMode);

            if (stopSfx)
                StopProjectileAudio(entityManager, entityCmd.entity);

            if (!sync.isSync)
            {
                // Shortens both lifetime values to 0.1 s.
                lifeTime.lifetime  = 0.1f;
                lifeTime.totalLifetime  =0.1f;
                entityManager.SetComponentData(entityCmd.entity, lifeTime);
                
                enemyComponent.isSyncWithHost = false;
                entityManager.SetComponentData(entityCmd.entity, enemyComponent);
            }
        }

        /// <summary>
        /// Pins the projectile to the anchor point on the host while the host's DisplayFrame lies
        /// within the anchor's frameRange. A host without DisplayFrame ends the sync.
        /// </summary>
        void SyncEntityWithAnchor(EntityManager entityManager, Entity entity, Entity hostEntity,ref EntitySyncHostCompnent sync, ref bool stopSfx, ref bool cleanParticle, quaternion rot, float3 trans)
        {
            if (entityManager.HasComponent<EntityAnchorComponent>(entity))
            {
                if (!entityManager.HasComponent<DisplayFrame>(hostEntity))
                {
                    sync.isSync = false;
                    return;
                }
                
                var currentFrame = entityManager.GetComponentData<DisplayFrame>(hostEntity);
                var anchor = entityManager.GetComponentData<EntityAnchorComponent>(entity);

                // Allows half a frame of slack on each side, so a range of (10, 20) accepts frames
                // 9.5 through 20.5.
                if (currentFrame.Value < anchor.frameRange.x - 0.5f ||
                    currentFrame.Value > anchor.frameRange.y + 0.5f)
                {
                    sync.isSync = false;
                    return;
                }
                
                // Carries anchorPos from the host's local space into world space using the host's
                // rotation and translation.
                var hostWorldSpace =       math.transform(
                    new float4x4(
                        new float3x3(rot),
                        trans
                    ), anchor.anchorPos);
                
                // The projectile faces from the host position, lifted to y = 0.5, toward the
                // anchor point.
                var rostPos = trans;
                rostPos.y = 0.5f;
                var v = hostWorldSpace -rostPos;
                var q1 = quaternion.LookRotationSafe(math.normalize(v), math.up());
                entityManager.SetComponentData(entity, new Rotation { Value = q1 });
                entityManager.SetComponentData(entity, new Translation { Value = hostWorldSpace });
                return;
            }

            // A projectile without EntityAnchorComponent clears syncWithAnchor and writes the
            // component back, so later commands take the host path; this call changes nothing
            // else.
            sync.syncWithAnchor = false;
            entityManager.SetComponentData(entity, sync);
        }

        /// <summary>
        /// Acts only when the host has both AbilityComponent and UnitMoveComponent; otherwise the
        /// sync continues unchanged. A host that is neither charging, in a combo attack, nor an
        /// elite mover also leaves the projectile untouched.
        /// </summary>
        void SyncEntityWithEntityHost(EntityManager entityManager, Entity en, Entity hostEn, ref EntitySyncHostCompnent sync, ref bool stopSfx, ref bool cleanParticle, quaternion rot, float3 trans)
        {
            if (entityManager.HasComponent<AbilityComponent>(hostEn) && 
                entityManager.HasComponent<UnitMoveComponent>(hostEn))
            {
                var moveComponent = entityManager.GetComponentData<UnitMoveComponent>(hostEn);
                var comboStateComp = entityManager.GetComponentData<AbilityComponent>(hostEn);
                var enemyComponent= entityManager.GetComponentData<EnemyProjectileComponent>(en);
                // A dead host ends the sync.
                if (moveComponent.die)
                {
                    sync.isSync = false;
                    return;
                }
                
                // While the host is charging or in a combo attack, only the position follows it.
                if (moveComponent.charging || comboStateComp.hasComboAtk)
                {
                    entityManager.SetComponentData(en, new Translation { Value = trans });
                    if (moveComponent.chargeSystem)
                    {
                        if (entityManager.HasComponent<ChargeComponent>(hostEn))
                        {
                            var chargeComponent = entityManager.GetComponentData<ChargeComponent>(hostEn);

                            // Rotation and direction are copied only at StartCharge or when
                            // isPredictHero is set. The copied chargeDirection is what the job
                            // flies along once the sync ends.
                            if (chargeComponent.chargeBehaviour == UnitChargeBehaviour.StartCharge || chargeComponent.isPredictHero)
                            {
                                enemyComponent.direction = chargeComponent.chargeDirection;
                                entityManager.SetComponentData(en, new Rotation { Value = rot });
                                entityManager.SetComponentData(en, enemyComponent);
                             
                            }
                        }
                    }
                    
                    return;
                }

                // An elite host must have eliteMoveSystem set, or the sync ends. Otherwise its
                // moveDirection, rotation and position are all copied.
                if (entityManager.HasComponent<EliteMovementComponent>(hostEn))
                {
                    if (!moveComponent.eliteMoveSystem)
                    {
                        sync.isSync = false;
                        return;
                    }
                    var eliteMovementComponent = entityManager.GetComponentData<EliteMovementComponent>(hostEn);
                    enemyComponent.direction = eliteMovementComponent.moveDirection;
                    entityManager.SetComponentData(en, enemyComponent);
               
                    entityManager.SetComponentData(en, new Rotation { Value = rot });
                    entityManager.SetComponentData(en, new Translation { Value = trans });
                }
            }
        }

        /// <summary>
        /// Applies to the entity's own ParticleSystem and to those on its direct children, one
        /// level deep.
        /// </summary>
        void CleanEntityParticle(EntityManager entityManager, Entity entity, CleanType cleanMode)
        {
            if (entityManager.HasComponent<ParticleSystem>(entity))
            {
                var psParent = entityManager.GetComponentObject<ParticleSystem>(entity);
                var psMainModuleParent = psParent.main;
                // Resets simulationSpeed to 1 before stopping.
                psMainModuleParent.simulationSpeed = 1.0f;
                var emissionOfParent = psParent.emission;
                var prdParticle = entityManager.GetComponentObject<ParticleSystemRenderer>(entity);
                switch (cleanMode)
                {  
                    // None and CleanParticleSystem both turn off emission and leave live particles
                    // to finish; CleanParticleImmediately instead turns off looping and hides the
                    // renderer. Stop is called in every case.
                    case CleanType.None:
                        emissionOfParent.enabled = false;
                        break;
                    case CleanType.CleanParticleSystem:
                        emissionOfParent.enabled = false;
                        break;
                    case CleanType.CleanParticleImmediately:
                    {
                        psMainModuleParent.loop = false;
                        prdParticle.enabled     = false;
                        break;
                    }
                }
                psParent.Stop();
            }

            // Children that no longer exist, or that lack a ParticleSystem, are skipped.
            if (entityManager.HasComponent<Child>(entity))
            {
                var bf = entityManager.GetBuffer<Child>(entity);
                for (int i = 0; i < bf.Length; i++)
                {
                    var child = bf[i].Value;
                    if (!entityManager.Exists(child)) continue;
                    if (!entityManager.HasComponent<ParticleSystem>(child)) continue;
                    {
                        var  psChild           = entityManager.GetComponentObject<ParticleSystem>(child);
                        var psMainModuleChild = psChild.main;
                        psMainModuleChild.simulationSpeed = 1.0f;
                        var emissionOfChild = psChild.emission;
                        var prd = entityManager.GetComponentObject<ParticleSystemRenderer>(child);
                        switch (cleanMode)
                        {
                            case CleanType.None:
                                emissionOfChild.enabled = false;
                                break;
                            case CleanType.CleanParticleSystem:
                                emissionOfChild.enabled = false;
                                break;
                            case CleanType.CleanParticleImmediately:
                            {
                                psMainModuleChild.loop = false;
                                prd.enabled            = false;
                                break;
                            }
                        }
                        psChild.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Fades a projectile out and marks it destroy after two seconds. The first Child is
        /// treated as the holder of the spinning component and the particle children, so a present
        /// Child buffer must be non-empty, and that child must have its own Child buffer.
        /// </summary>
        void FadeProjectile(Entity triggerEntity)
        {
            if (!EntityManager.Exists(triggerEntity)) return; 
            if (EntityManager.HasComponent<Child>(triggerEntity))
            {
                // Takes the first child only.
                var audioChild = EntityManager.GetBuffer<Child>(triggerEntity)[0].Value;

                if (EntityManager.HasComponent<SpinningComponent>(audioChild))
                {
                    var spinning = EntityManager.GetComponentData<SpinningComponent>(audioChild);
                    // Slows spinning by a factor of 1.25, so a speed of 10 becomes 8.
                    spinning.speed /= 1.25f;
                    EntityManager.SetComponentData(audioChild, spinning);
                }

                var bf = EntityManager.GetBuffer<Child>(audioChild);

                for (int i = 0; i < bf.Length; i++)
                {
                    var child = bf[i].Value;
                    if (!EntityManager.Exists(child)) continue;
                    if (EntityManager.HasComponent<ParticleSystem>(child))
                    {
                        var psChild = EntityManager.GetComponentObject<ParticleSystem>(child);
                        // Tweens alpha from 1 to 0 over 0.7 s on colour over lifetime and on
                        // trails. Because AutoKill is off, each tween is registered with the
                        // cleaner, which OnUpdate invokes at end of level.
                        var fadeTween = DOTween
                            .To(() => (1), t =>
                            {
                                global::RGUtility.SetAlphaColorOverLifetime(psChild, t);
                                global::RGUtility.SetAlphaColorOverLifeTimeOnTrails(psChild, t);
                            }, 0f, 0.7f)
                            .SetAutoKill(false);
                        _doTweenEcsCleaner.AddHandleCleanTween(fadeTween);
                    }
                }
                // An empty 2-second tween serves as a timer; on completion, the flag update is
                // deferred to TaskMasterSystem's update callback rather than done inside the tween
                // callback.
                var t2 = DOTween.To(() => (1), t => { }, 0f, 2f).OnComplete(() =>
                {
                    _taskMasterSystem.AddUpdateCallback(() =>
                    {
                        // The projectile may have been destroyed during the two seconds.
                        if (!EntityManager.Exists(triggerEntity)) return;
                        var proj = EntityManager.GetComponentData<EnemyProjectileComponent>(triggerEntity);
                        proj.destroy = true;
                        EntityManager.SetComponentData(triggerEntity, proj);
                    });
                }).SetAutoKill(false);
                _doTweenEcsCleaner.AddHandleCleanTween(t2);
            }
        }

        /// <summary>
        /// Only raises isStop; an entity without ProjectileSFXComponent is left untouched.
        /// </summary>
        void StopProjectileAudio(EntityManager em, Entity entity)
        {
            if (!em.HasComponent<ProjectileSFXComponent>(entity)) return;
            var sfxComponent = em.GetComponentData<ProjectileSFXComponent>(entity);
            sfxComponent.isStop = true;
            em.SetComponentData(entity, sfxComponent);
        }

        /// <summary>
        /// Instantiates the converted prop at the hit pose that the job queued.
        /// </summary>
        void SpawnPropOnProjectileHit(AbilityCommand propCmd, EntityManager entityManager)
        {
            var entity = entityManager.Instantiate(propCmd.entity);
            entityManager.SetComponentData(entity, new Translation { Value = propCmd.position });
            entityManager.SetComponentData(entity, new Rotation { Value    = propCmd.rotation });
            // LocalToWorld is set along with Translation and Rotation, so the matrix already
            // matches the pose written here.
            entityManager.SetComponentData(entity, new LocalToWorld
            {
                Value = new float4x4(new float3x3(propCmd.rotation), propCmd.position)
            });
            
            // A prop that is itself an enemy projectile takes the queued damage (value.x) and
            // radius (value.y).
            if (entityManager.HasComponent<EnemyProjectileComponent>(entity) && entityManager.Exists(propCmd.entity))
            {
                var enemyComp       = entityManager.GetComponentData<EnemyProjectileComponent>(entity);
                enemyComp.damage                = propCmd.value.x;
                enemyComp.radius                = propCmd.value.y;
                enemyComp.radiusParameter.x     = propCmd.value.y;
                entityManager.SetComponentData(entity, enemyComp);
            }
            
            // A breakable trap prop notifies the trap manager at the hit position with its trapId.
            if (entityManager.HasComponent<BreakableTrapComponent>(entity) && entityManager.Exists(propCmd.entity))
            {
                var breakableTrapComponent = entityManager.GetComponentData<BreakableTrapComponent>(entity);
                _trapManager.ActionOnGroundHit(propCmd.position, breakableTrapComponent.trapId);
            }
            
        }

        /// <summary>
        /// Evaluates the Bernstein form: t = 0 gives p0, t = 1 gives p3, and t = 0.5 weights the
        /// points 0.125, 0.375, 0.375, 0.125.
        /// </summary>
        public static float3 CalculateCubicBezierPoint(float t, float3 p0, float3 p1,
            float3 p2, float3 p3)
        {
            float u   = 1 - t;
            float tt  = t * t;
            float uu  = u * u;
            float uuu = uu * u;
            float ttt = tt * t;

            var  p = uuu * p0;
            p += 3 * uu * t * p1;
            p += 3 * u * tt * p2;
            p += ttt * p3;

            return p;
        }
        
        /// <summary>
        /// x and z are lerped by t, but y depends only on the 3D distance between the points: under
        /// 6 it is 1.4, otherwise the distance divided by 4, so a distance of 10 gives 2.5.
        /// </summary>
        public static float3 BeizierLerp(float t, float3 p0, float3 p1)
        {
            return new float3
            {
               x=Mathf.Lerp(p0.x, p1.x, t),
               z=Mathf.Lerp(p0.z, p1.z, t),
               y=math.distance(p0,p1)  < 6f ? 1.4f :math.distance(p0,p1) / 4  
            };
        }
  
        
    }
}
