/*
 * Moves projectile entities each frame in a Burst-compiled parallel job. Anything that needs
 * managed objects or per-entity structural changes becomes a ProjectileTrigger record in a shared
 * queue instead. The job handles four orbit types (Line, Curve, Circlic and Physics), plus
 * distance-based clean-up, bounce requests and homing requests. Destroys go straight into the
 * end-of-simulation command buffer. The job handle is handed to TaskMasterSystem along with
 * HandleJobComplete, which drains the queue on the main thread and spawns impacts, retargets
 * bounces, steers homing, fades particle trails with DOTween and raises the two public events.
 * Nothing is scheduled until Resolve has fetched its services, and UnResolve stops scheduling
 * again.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;
using Hash128 = Unity.Entities.Hash128;
using Material = UnityEngine.Material;
using Quaternion = UnityEngine.Quaternion;
using Random = Unity.Mathematics.Random;

namespace NORDEVEX
{
    /// <summary>
    /// Implements IDynamicResolveSystem, so its service references are attached and detached
    /// through Resolve and UnResolve, separately from OnCreate and OnDestroy.
    /// </summary>
    public class ProjectileSystem : SystemBase, IDynamicResolveSystem
    {
        /// <summary>
        /// Receives this system's job handle and the HandleJobComplete callback on every update
        /// that schedules the job.
        /// </summary>
        private TaskMasterSystem _taskMasterSystem;
        private IHeroPositionProvider _positionProvider;
        private IImpactSpawner _impactSpawner;
        private IDOTweenECSCleaner _doTweenEcsCleaner;

        /// <summary>
        /// Plays back the destroys recorded by the job; it only waits for the job because OnUpdate
        /// registers the job handle with it.
        /// </summary>
        protected EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        /// <summary>
        /// Radius around the hero target position beyond which projectiles without
        /// changeCleanDistance are cleaned up; OnUpdate copies it into a local because the job
        /// lambda captures locals, not system fields.
        /// </summary>
        protected float cleanDistance = 24f;
        /// <summary>
        /// Written in parallel by the job and emptied only in HandleJobComplete; it is persistent
        /// because records survive from the job to the main-thread drain, and OnDestroy releases
        /// it.
        /// </summary>
        private NativeQueue<ProjectileTrigger> _triggerQueue;
        /// <summary>
        /// Gate for OnUpdate: while false no job is scheduled and the queue gets no new records.
        /// </summary>
        private bool _resolved;

        public event Action<CleanDistanceEventData> OnCleanDistanceEvent;
        public event Action<HitGroundPhysicsEventData> OnHitGroundPhysicsEvent;

        /// <summary>
        /// Only clears the flag; the resolved service references stay assigned but go unused
        /// because OnUpdate returns early.
        /// </summary>
        public void UnResolve()
        {
            _resolved = false;
        }

        /// <summary>
        /// Must run before OnUpdate does any work, since the job reads the hero target position and
        /// the handlers use the impact spawner and tween cleaner.
        /// </summary>
        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _impactSpawner = CoreLifetimeScope.SharedContainer.Resolve<IImpactSpawner>();
            _doTweenEcsCleaner = CoreLifetimeScope.SharedContainer.Resolve<IDOTweenECSCleaner>();
            _resolved = true;
        }

        protected override void OnCreate()
        {
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            // Persistent allocation lets the queue outlive a single frame; OnDestroy is its only
            // disposal.
            _triggerQueue = new NativeQueue<ProjectileTrigger>(Allocator.Persistent);
        }

        protected override void OnDestroy()
        {
            _triggerQueue.Dispose();
        }

        protected override void OnUpdate()
        {
            // Returning here skips both the job and the TaskMasterSystem registration, so
            // HandleJobComplete is not queued for this frame.
            if (!_resolved)
            {
                return;
            }

            var deltatime = Time.DeltaTime;
            var elapsedTime = (float)Time.ElapsedTime;
            // The parallel writer takes entityInQueryIndex as its sort key, which keeps command
            // playback order stable no matter which worker recorded it.
            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();

            // Read once on the main thread because the Burst job cannot call the managed provider.
            var targetPos = _positionProvider.TargetPosition3;
            var cleanDist = cleanDistance;
            var triggerQueue = _triggerQueue.AsParallelWriter();

            // Per entity, the stages run in this order: movement (unless locked), clean-up by
            // distance, bounce request, homing request. Each early return skips every later stage
            // for that entity in this frame.
            Entities
                .ForEach((Entity en,
                    int entityInQueryIndex,
                    ref ProjectileComponent projectile,
                    ref Translation trans,
                    ref Rotation rot) =>
                {
                    // lockMovement is set by the ground checks and the Physics trigger below, and
                    // nothing in this job clears it; once set, only clean-up, bounce and homing
                    // still run.
                    if (!projectile.lockMovement)
                    {
                        // Straight flight: with a unit direction, speed 10 and deltatime 0.02, the
                        // projectile moves 0.2 units this frame.
                        if (projectile.projectileOrbitType == ProjectileOrbitType.Line)
                        {
                            trans.Value += projectile.direction * projectile.speed * deltatime;

                            // Acceleration is applied after the move, so a change in speed first
                            // shows up next frame.
                            projectile.speed += deltatime * projectile.speedIncreaseOverTime;
                            if (projectile.homing)
                            {
                                // For homing projectiles HandleJobComplete rewrites direction on
                                // the main thread, and this keeps the visual rotation matched to
                                // it.
                                rot.Value = quaternion.LookRotationSafe(projectile.direction, math.up());
                            }
                        }


                        // Curve flight evaluates a cubic Bézier from startPosition through p2 and
                        // p3 to targetPosition. Here speed is in curve-parameter units per second,
                        // so speed 0.5 takes 2 seconds to go from t 0 to 1.
                        if (projectile.projectileOrbitType == ProjectileOrbitType.Curve)
                        {
                            trans.Value = CalculateCubicBezierPoint(projectile.t,
                                projectile.startPosition, projectile.p2, projectile.p3,
                                projectile.targetPosition);

                            // t advances after the position is taken, so this frame's position
                            // uses the value from the previous frame.
                            projectile.t += projectile.speed * deltatime;
                            projectile.speed += deltatime * projectile.speedIncreaseOverTime;
                            // Horizontal distance only, because the target's own y replaces the
                            // projectile's. Within 1.5 units the last rotation is kept, since the
                            // vector to the target gets short and normalizing a zero vector would
                            // produce NaN.
                            if (math.distance(new float3(trans.Value.x, projectile.targetPosition.y, trans.Value.z),
                                    projectile.targetPosition) > 1.5f)
                            {
                                var targetRot =
                                    quaternion.LookRotation(math.normalize(projectile.targetPosition - trans.Value), math.up());
                                // Faces the target first, then applies offsetRotate in that local
                                // frame.
                                rot.Value = QuaternionMultiple(targetRot, projectile.offsetRotate);
                            }


                            // When enabled, this overrides the rotation above with a
                            // finite-difference tangent between the already-advanced t and t +
                            // 0.1.
                            if (projectile.orientAlongCurve)
                            {
                                var pointA = CalculateCubicBezierPoint(projectile.t, projectile.startPosition,
                                    projectile.p2, projectile.p3,
                                    projectile.targetPosition);

                                var pointB = CalculateCubicBezierPoint(projectile.t + 0.1f, projectile.startPosition,
                                    projectile.p2, projectile.p3,
                                    projectile.targetPosition);

                                rot.Value = quaternion.LookRotationSafe(pointB - pointA, math.up());
                            }

                            // Landing ends curve flight. Without lockAtGroundLevelHandle the
                            // projectile is snapped to y = 0 and destroyed through the command
                            // buffer. With it, the entity is kept and handed to its clean mode at
                            // targetPosition.
                            if (projectile.lockAtGroundLevel && trans.Value.y <= 0)
                            {
                                projectile.lockMovement = true;
                                if (!projectile.lockAtGroundLevelHandle)
                                {
                                    trans.Value.y = 0;
                                    ecb.DestroyEntity(entityInQueryIndex, en);
                                }

                                // Only impact types whose numeric value exceeds 1 enqueue
                                // anything, and the clean-mode triggers below are nested inside
                                // this check as well; HandleJobComplete also skips
                                // ImpactType.None.
                                if ((int)projectile.impactType > 1)
                                {
                                    triggerQueue.Enqueue(new ProjectileTrigger
                                    {
                                        triggerType = ProjectileTriggerType.Impact,
                                        impactType = projectile.impactType,
                                        direction = projectile.direction,
                                        position = projectile.lockAtGroundLevelHandle
                                            ? projectile.targetPosition
                                            : trans.Value
                                    });

                                    // A handle-locked projectile is not destroyed here, so its
                                    // clean-up is routed by cleanMode; only the ParticleSystem,
                                    // ParticleSystemKeepTrail and InvokeEvent modes enqueue a
                                    // record.
                                    if (projectile.lockAtGroundLevelHandle)
                                    {
                                        if (projectile.cleanMode == ProjectileCleanMode.ParticleSystem)
                                        {
                                            triggerQueue.Enqueue(new ProjectileTrigger
                                            {
                                                triggerType = ProjectileTriggerType.ParticleSystemClean,
                                                entity = en,
                                            });
                                        }
                                        else if (projectile.cleanMode ==
                                                 ProjectileCleanMode.ParticleSystemKeepTrail)
                                        {
                                            triggerQueue.Enqueue(new ProjectileTrigger
                                            {
                                                triggerType = ProjectileTriggerType.ParticleSystemKeepTrail,
                                                entity = en,
                                                particleKeepTrail = projectile.particleKeepTrail
                                            });
                                        }
                                        else if (projectile.cleanMode == ProjectileCleanMode.InvokeEvent)
                                        {
                                            triggerQueue.Enqueue(new ProjectileTrigger
                                            {
                                                triggerType = ProjectileTriggerType.InvokeEvent,
                                                entity = en,
                                                direction = projectile.direction,
                                                position = projectile.targetPosition
                                            });
                                        }
                                    }
                                }

                                // Ends this entity's frame; on later frames lockMovement skips
                                // movement, and only clean-up, bounce and homing still run.
                                return;
                            }
                        }


                        // Circlic flight has two phases. First it tweens from startPosition to
                        // targetPosition over tweenTime. Then it waits, counting p2.x down in
                        // seconds, optionally vibrating with p3 as elapsed, duration and
                        // amplitude. When the countdown ends, a second tween starts with new
                        // endpoints.
                        if (projectile.projectileOrbitType == ProjectileOrbitType.Circlic)
                        {
                            if (projectile.t <= projectile.tweenTime)
                            {
                                // t counts seconds and the ease reads t/tweenTime, so it eases 0
                                // to 1 over tweenTime. A tweenTime of 0 divides
                                // by zero.
                                projectile.t += deltatime;
                                var easeOfT = InterpolationKit.Ease(projectile.appearEase,
                                    projectile.t / projectile.tweenTime);

                                var nextPosition = math.lerp(projectile.startPosition, projectile.targetPosition, easeOfT);
                                trans.Value = nextPosition;
                                // The current rotation is captured on every tween frame, so the
                                // later vibration oscillates around the orientation the tween
                                // ended with.
                                projectile.offsetRotate = rot.Value;
                            }
                            else
                            {
                                projectile.p2.x -= deltatime;
                                if (projectile.vibrate)
                                {
                                    projectile.p3.x += deltatime;
                                    // The amplitude in degrees is p3.z scaled by the ease of
                                    // vibration progress; for p3 = (0.5, 1, 20) it is 20 times the
                                    // ease at 0.5.
                                    var plusLose = projectile.p3.z *
                                                   InterpolationKit.Ease(projectile.appearEase,
                                                       projectile.p3.x / projectile.p3.y);


                                    // Degrees about the local X axis, oscillating at the rate set
                                    // by speed and bounded by the eased amplitude.
                                    var p = math.sin(elapsedTime * projectile.speed) * plusLose;

                                    var calRot = Quaternion.Euler(p, 0, 0);
                                    rot.Value = (Quaternion)projectile.offsetRotate * calRot;
                                    // Once elapsed reaches the duration, vibration switches off
                                    // and the rest rotation is restored exactly.
                                    if (projectile.p3.x >= projectile.p3.y)
                                    {
                                        projectile.vibrate = false;
                                        rot.Value = projectile.offsetRotate;
                                    }
                                }

                                // The second leg goes from the current position back to the
                                // original startPosition. With lockAtGroundLevelHandle it instead
                                // goes p2.z units beyond targetPosition along the launch
                                // direction. Resetting t lets the first-phase branch run that
                                // tween over p2.y seconds.
                                if (projectile.p2.x <= 0)
                                {
                                    var startPos = projectile.startPosition;
                                    var dir = math.normalize(projectile.targetPosition - projectile.startPosition);


                                    if (projectile.lockAtGroundLevelHandle)
                                    {
                                        startPos = projectile.targetPosition + dir * projectile.p2.z;
                                    }

                                    projectile.targetPosition = startPos;

                                    projectile.startPosition = trans.Value;
                                    projectile.t = 0;
                                    projectile.tweenTime = projectile.p2.y;
                                    // The countdown keeps decreasing every frame, so this huge
                                    // value keeps it from reaching zero again.
                                    projectile.p2.x = float.MaxValue;
                                }
                            }
                        }

                        // This job never moves Physics projectiles. It only watches p2.x, which
                        // nothing in this job decreases for them, and when p2.x goes negative it
                        // reports the hit once; lockMovement then skips this block for good.
                        if (projectile.projectileOrbitType == ProjectileOrbitType.Physics)
                        {
                            if (projectile.p2.x < 0)
                            {
                                triggerQueue.Enqueue(new ProjectileTrigger
                                {
                                    triggerType = ProjectileTriggerType.InvokePhysicsEvent,
                                    entity = en,
                                    position = trans.Value
                                });
                                projectile.lockMovement = true;
                            }

                            // While movement is unlocked, Physics projectiles skip the ground
                            // check, max distance, clean-up, bounce and homing; once locked they
                            // fall through to clean-up like the others.
                            return;
                        }

                        // Reached only by Line and Circlic projectiles, or by Curve ones above
                        // ground. The projectile is sunk 0.15 to 0.5 units below ground, seeded
                        // from its position, so the same landing spot always gives the same depth.
                        if (projectile.lockAtGroundLevel && trans.Value.y <= 0)
                        {
                            projectile.lockMovement = true;

                            int seed = trans.Value.GetHashCode();
                            // Unity.Mathematics.Random rejects a zero seed, so a zero hash is
                            // replaced with 1.
                            Random rand = new Random(seed == 0 ? (uint)1 : (uint)seed);
                            trans.Value.y = rand.NextFloat(0.15f, 0.5f) * -1f;
                        }

                        // A maxDistance of 0 disables the limit; otherwise the projectile stops
                        // once it is that far from startPosition.
                        if (projectile.maxDistance != 0)
                        {
                            if (math.distance(projectile.startPosition, trans.Value) >= projectile.maxDistance)
                            {
                                projectile.speed = 0;
                            }
                        }
                    }

                    // Clean-up runs even for locked projectiles. With changeCleanDistance, each
                    // projectile measures its own cleanDistance from its startPosition; otherwise
                    // the shared radius is measured from the hero target position. destroyManual
                    // suppresses both checks.
                    if (projectile.changeCleanDistance)
                    {
                        if ((math.distance(projectile.startPosition, trans.Value) > projectile.cleanDistance
                             || projectile.forceCleanDislocating) && !projectile.destroyManual)
                        {
                            if (projectile.cleanMode == ProjectileCleanMode.ParticleSystem)
                            {
                                triggerQueue.Enqueue(new ProjectileTrigger
                                {
                                    triggerType = ProjectileTriggerType.ParticleSystemClean,
                                    entity = en,
                                });
                            }
                            else if (projectile.cleanMode == ProjectileCleanMode.ParticleSystemKeepTrail)
                            {
                                triggerQueue.Enqueue(new ProjectileTrigger
                                {
                                    triggerType = ProjectileTriggerType.ParticleSystemKeepTrail,
                                    entity = en,
                                    particleKeepTrail = projectile.particleKeepTrail
                                });
                            }
                            else if (projectile.cleanMode == ProjectileCleanMode.Destroy)
                            {
                                // Only Destroy mode removes the entity directly; the other listed
                                // modes defer to main-thread handlers, and any unlisted mode
                                // enqueues nothing but still returns.
                                ecb.DestroyEntity(entityInQueryIndex, en);
                            }
                            else if (projectile.cleanMode == ProjectileCleanMode.InvokeEvent)
                            {
                                triggerQueue.Enqueue(new ProjectileTrigger
                                {
                                    triggerType = ProjectileTriggerType.InvokeEvent,
                                    entity = en,
                                    direction = projectile.direction,
                                    position = trans.Value
                                });
                            }

                            // The handlers remove ProjectileComponent, destroy the entity or set
                            // destroyManual; until one of them runs, this check fires again each
                            // frame.
                            return;
                        }
                    }
                    else if (math.distance(targetPos, trans.Value) > cleanDist
                             || projectile.forceCleanDislocating)
                    {
                        if (!projectile.destroyManual)
                        {
                            if (projectile.cleanMode == ProjectileCleanMode.InvokeEvent)
                            {
                                triggerQueue.Enqueue(new ProjectileTrigger
                                {
                                    triggerType = ProjectileTriggerType.InvokeEvent,
                                    entity = en,
                                    direction = projectile.direction,
                                    position = trans.Value
                                });
                            }
                            else
                            {
                                ecb.DestroyEntity(entityInQueryIndex, en);
                            }

                            return;
                        }
                    }

                    // The bouncing flag is consumed once per request. The bounce point's x and z
                    // come from p2, and its y from the current translation.
                    if (projectile.bouncing)
                    {
                        projectile.bounces -= 1;
                        projectile.bouncing = false;
                        triggerQueue.Enqueue(new ProjectileTrigger
                        {
                            triggerType = ProjectileTriggerType.Bounces,
                            entity = en,
                            direction = projectile.direction,
                            position = new float3(projectile.p2.x, trans.Value.y, projectile.p2.z)
                        });
                    }

                    // Homing waits for delayHoming to count down. After that, it asks for a
                    // steering update only when direction differs from the last recorded one.
                    // Since each main-thread Slerp changes direction, requests keep coming until
                    // the projectile is aligned.
                    if (projectile.homing)
                    {
                        if (projectile.delayHoming > 0.0)
                        {
                            projectile.delayHoming -= deltatime;
                        }
                        else
                        {
                            var resetHoming = false;
                            if (math.any(projectile.previousHomingDirection != projectile.direction))
                            {
                                resetHoming = true;
                                projectile.previousHomingDirection = projectile.direction;
                            }

                            if (projectile.targetEntity == Entity.Null || !resetHoming)
                            {
                                // Also ends homing requests for projectiles without a target
                                // entity; this is the last stage, so nothing else is skipped.
                                return;
                            }

                            triggerQueue.Enqueue(new ProjectileTrigger
                            {
                                triggerType = ProjectileTriggerType.Homing,
                                entity = en,
                                direction = projectile.direction,
                                position = trans.Value
                            });
                        }
                    }
                }).WithBurst().ScheduleParallel();

            // Makes command-buffer playback wait for this job, so its recorded destroys are not
            // replayed while it is still writing.
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
            // HandleJobComplete reads _triggerQueue, so it may only run after this Dependency has
            // completed and the parallel writer has stopped.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        /// <summary>
        /// Drains every queued trigger on the main thread. Records from different workers arrive in
        /// no guaranteed order. The checks are independent ifs, and each handler re-checks that the
        /// entity exists, because command-buffer playback or an earlier trigger may have removed
        /// it.
        /// </summary>
        private void HandleJobComplete()
        {
            while (_triggerQueue.TryDequeue(out var trigger))
            {
                if (trigger.triggerType == ProjectileTriggerType.Impact && trigger.impactType != ImpactType.None)
                {
                    _impactSpawner.SpawnImpacts(new ImpactPoint
                    {
                        impactType = trigger.impactType,
                        location = trigger.position
                    });
                }

                if (trigger.triggerType == ProjectileTriggerType.Bounces)
                {
                    Bounces(trigger.entity, trigger.position);
                }

                if (trigger.triggerType == ProjectileTriggerType.ParticleSystemClean)
                {
                    CleanParticleSystem(trigger.entity);
                }

                // The Throwing variant goes to FadeThrowEntity, which keeps the projectile moving.
                // The other listed variants strip ProjectileComponent and fade the trails.
                if (trigger.triggerType == ProjectileTriggerType.ParticleSystemKeepTrail)
                {
                    if (trigger.particleKeepTrail == ProjectileParticleKeepTrail.Arrow)
                    {
                        CleanParticleSystemTrail(trigger.entity);
                    }
                    else if (trigger.particleKeepTrail == ProjectileParticleKeepTrail.CrossbowTornado)
                    {
                        CleanParticleSystemTrailCrossbowTornado(trigger.entity);
                    }
                    else if (trigger.particleKeepTrail == ProjectileParticleKeepTrail.Flail)
                    {
                        CleanParticleSystemTrailFlail(trigger.entity);
                    }
                    else if (trigger.particleKeepTrail == ProjectileParticleKeepTrail.Throwing)
                    {
                        FadeThrowEntity(trigger.entity);
                    }
                    else if (trigger.particleKeepTrail == ProjectileParticleKeepTrail.IceCrossbow)
                    {
                        CleanParticleSystemTrailIceCrossbow(trigger.entity);
                    }
                }

                if (trigger.triggerType == ProjectileTriggerType.InvokeEvent)
                {
                    InvokeEventThenDestroy(trigger);
                }

                if (trigger.triggerType == ProjectileTriggerType.InvokePhysicsEvent)
                {
                    InvokePhysicHitGroundEvent(trigger);
                }

                if (trigger.triggerType == ProjectileTriggerType.Homing)
                {
                    HomingHandling(trigger);
                }
            }
        }

        /// <summary>
        /// Reads the component fresh, because the job's copy is gone, and steers from the position
        /// recorded by the job. Only targets with UnitMoveComponent are followed.
        /// </summary>
        private void HomingHandling(ProjectileTrigger projectileTrigger)
        {
            if (!EntityManager.Exists(projectileTrigger.entity))
            {
                return;
            }

            if (EntityManager.HasComponent<ProjectileComponent>(projectileTrigger.entity))
            {
                var proj = EntityManager.GetComponentData<ProjectileComponent>(projectileTrigger.entity);
                if (EntityManager.Exists(proj.targetEntity))
                {
                    if (EntityManager.HasComponent<UnitMoveComponent>(proj.targetEntity))
                    {
                        var targetPosition =
                            EntityManager.GetComponentData<LocalToWorld>(proj.targetEntity).Position;

                        const float vMax = 1000f;

                        var startPointY = proj.startPosition.y;
                        // The aim point is kept between the launch height and 1000, so a homing
                        // projectile never dives below the height it was fired from.
                        targetPosition.y = math.clamp(targetPosition.y, startPointY, vMax);

                        var newDirectionVectorNormalized =
                            math.normalizesafe(targetPosition - projectileTrigger.position);

                        // Vector3.Slerp clamps its fraction to 0..1; with speedHomingRotate 5 and
                        // deltatime 0.02 the direction turns 10% of the way toward the target this
                        // frame.
                        var newDir = Vector3.Slerp(proj.direction,
                            newDirectionVectorNormalized,
                            Time.DeltaTime * proj.speedHomingRotate);

                        proj.direction = newDir;
                        EntityManager.SetComponentData(projectileTrigger.entity, proj);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the clean-distance event synchronously, then destroys the entity. Without
        /// AttackComponent neither happens, and the entity keeps its ProjectileComponent.
        /// </summary>
        private void InvokeEventThenDestroy(ProjectileTrigger projectileTrigger)
        {
            if (!EntityManager.Exists(projectileTrigger.entity))
            {
                return;
            }

            if (EntityManager.HasComponent<AttackComponent>(projectileTrigger.entity))
            {
                var attackCompo = EntityManager.GetComponentData<AttackComponent>(projectileTrigger.entity);
                OnCleanDistanceEvent?.Invoke(new CleanDistanceEventData
                {
                    itemInstanceID = attackCompo.itemInstanceID,
                    entityPosition = projectileTrigger.position,
                    projectileDirection = projectileTrigger.direction
                });

                EntityManager.DestroyEntity(projectileTrigger.entity);
            }
        }

        /// <summary>
        /// Reports a Physics projectile's ground hit without destroying it; the entity is passed to
        /// subscribers, and the job's lockMovement keeps this from repeating.
        /// </summary>
        private void InvokePhysicHitGroundEvent(ProjectileTrigger projectileTrigger)
        {
            if (!EntityManager.Exists(projectileTrigger.entity))
            {
                return;
            }

            if (EntityManager.HasComponent<AttackComponent>(projectileTrigger.entity))
            {
                var attackCompo = EntityManager.GetComponentData<AttackComponent>(projectileTrigger.entity);
                OnHitGroundPhysicsEvent?.Invoke(new HitGroundPhysicsEventData
                {
                    itemInstanceID = attackCompo.itemInstanceID,
                    projectilePosition = projectileTrigger.position,
                    projectileEntity = projectileTrigger.entity
                });
            }
        }


        /// <summary>
        /// Marks the attack as discarded, removes ProjectileComponent so the job stops processing
        /// the entity, and gives it a 1-second lifetime. Its particle systems stop emitting and
        /// speed up (root 5x, children 10x) so live particles finish quickly.
        /// </summary>
        void CleanParticleSystem(Entity triggerEntity)
        {
            if (!EntityManager.Exists(triggerEntity))
            {
                return;
            }

            if (EntityManager.HasComponent<ProjectileComponent>(triggerEntity))
            {
                if (EntityManager.HasComponent<AttackComponent>(triggerEntity))
                {
                    var attackCompo = EntityManager.GetComponentData<AttackComponent>(triggerEntity);
                    attackCompo.discard = true;
                    attackCompo.discardBreakable = true;
                    EntityManager.SetComponentData(triggerEntity, attackCompo);
                }

                EntityManager.RemoveComponent<ProjectileComponent>(triggerEntity);
                EntityManager.AddComponentData<LifeTimeComponent>(triggerEntity,
                    new LifeTimeComponent { lifetime = 1, totalLifetime = 1 });

                if (EntityManager.HasComponent<ParticleSystem>(triggerEntity))
                {
                    ParticleSystem ps = EntityManager.GetComponentObject<ParticleSystem>(triggerEntity);
                    var main = ps.main;
                    main.simulationSpeed = 5f;
                    var emission = ps.emission;
                    emission.enabled = false;
                }

                // The Child buffer is fetched after the structural changes above, because such
                // changes invalidate buffer handles obtained earlier.
                if (EntityManager.HasComponent<Child>(triggerEntity))
                {
                    var child = EntityManager.GetBuffer<Child>(triggerEntity);

                    for (var i = 0; i < child.Length; i++)
                    {
                        var childEn = child[i].Value;
                        if (EntityManager.Exists(childEn))
                        {
                            if (EntityManager.HasComponent<ParticleSystem>(childEn))
                            {
                                var ps = EntityManager.GetComponentObject<ParticleSystem>(childEn);
                                var main = ps.main;
                                main.simulationSpeed = 10f;
                                var emission = ps.emission;
                                emission.enabled = false;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Same discard, removal and lifetime steps as CleanParticleSystem, but each particle
        /// system is faded by CleanTrail with its default zero durations and no callbacks.
        /// </summary>
        void CleanParticleSystemTrail(Entity triggerEntity)
        {
            if (!EntityManager.Exists(triggerEntity))
            {
                return;
            }

            if (EntityManager.HasComponent<ProjectileComponent>(triggerEntity))
            {
                if (EntityManager.HasComponent<AttackComponent>(triggerEntity))
                {
                    var attackCompo = EntityManager.GetComponentData<AttackComponent>(triggerEntity);
                    attackCompo.discard = true;
                    attackCompo.discardBreakable = true;
                    EntityManager.SetComponentData(triggerEntity, attackCompo);
                }

                EntityManager.RemoveComponent<ProjectileComponent>(triggerEntity);
                EntityManager.AddComponentData<LifeTimeComponent>(triggerEntity,
                    new LifeTimeComponent { lifetime = 1, totalLifetime = 1 });

                if (EntityManager.HasComponent<ParticleSystem>(triggerEntity))
                {
                    var ps = EntityManager.GetComponentObject<ParticleSystem>(triggerEntity);

                    CleanTrail(triggerEntity, ps);
                }

                if (EntityManager.HasComponent<Child>(triggerEntity))
                {
                    var child = EntityManager.GetBuffer<Child>(triggerEntity);

                    for (var i = 0; i < child.Length; i++)
                    {
                        var childEn = child[i].Value;
                        if (EntityManager.Exists(childEn))
                        {
                            if (EntityManager.HasComponent<ParticleSystem>(childEn))
                            {
                                var ps = EntityManager.GetComponentObject<ParticleSystem>(childEn);

                                CleanTrail(childEn, ps);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Child particle systems fade their trail colour linearly over 0.3 s. The inertia push is
        /// passed as the TrailColor callback, so it only starts for children using that clean mode,
        /// and it starts at the same time as the fade.
        /// </summary>
        void CleanParticleSystemTrailCrossbowTornado(Entity triggerEntity)
        {
            if (!EntityManager.Exists(triggerEntity))
                return;

            if (EntityManager.HasComponent<ProjectileComponent>(triggerEntity))
            {
                if (EntityManager.HasComponent<AttackComponent>(triggerEntity))
                {
                    var attackCompo = EntityManager.GetComponentData<AttackComponent>(triggerEntity);
                    attackCompo.discard = true;
                    attackCompo.discardBreakable = true;
                    EntityManager.SetComponentData(triggerEntity, attackCompo);
                }

                EntityManager.RemoveComponent<ProjectileComponent>(triggerEntity);
                EntityManager.AddComponentData(triggerEntity,
                    new LifeTimeComponent { lifetime = 1, totalLifetime = 1 });

                if (EntityManager.HasComponent<ParticleSystem>(triggerEntity))
                {
                    var ps = EntityManager.GetComponentObject<ParticleSystem>(triggerEntity);
                    CleanTrail(triggerEntity, ps);
                }

                if (EntityManager.HasComponent<Child>(triggerEntity))
                {
                    var child = EntityManager.GetBuffer<Child>(triggerEntity);

                    for (var i = 0; i < child.Length; i++)
                    {
                        var childEn = child[i].Value;

                        if (!EntityManager.Exists(childEn))
                            continue;

                        if (!EntityManager.HasComponent<ParticleSystem>(childEn))
                            continue;

                        var childPs = EntityManager.GetComponentObject<ParticleSystem>(childEn);
                        CleanTrail(childEn, childPs, 0.3f, 0, Ease.Linear, Ease.Unset, default, () =>
                        {
                            TrailInertia(childEn, 5f, 0.3f, Ease.OutQuart);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Tweens an offset from 0 to endValue and writes Translation as the start translation plus
        /// that offset along +Z, facing +Z. For a child entity, Translation is relative to its
        /// parent. The tween is not auto-killed and is registered with the tween cleaner.
        /// </summary>
        void TrailInertia(Entity entity, float endValue, float duration, Ease ease)
        {
            var startPos = EntityManager.GetComponentData<Translation>(entity).Value;
            var tweener = DOTween.To(() => { return 0f; }, t =>
                {
                    EntityManager.SetComponentData(entity, new Translation
                    {
                        Value = startPos + math.forward() * t
                    });

                    EntityManager.SetComponentData(entity, new Rotation
                    {
                        Value = quaternion.LookRotation(
                            math.forward(),
                            math.up())
                    });
                }, endValue, duration)
                .SetEase(ease)
                .SetAutoKill(false);
            _doTweenEcsCleaner.AddCleanDoTween(tweener);
        }

        /// <summary>
        /// Same as the crossbow-tornado variant, but the children drift 2 units with OutCubic
        /// easing instead of 5 with OutQuart.
        /// </summary>
        void CleanParticleSystemTrailFlail(Entity triggerEntity)
        {
            if (!EntityManager.Exists(triggerEntity))
                return;

            if (EntityManager.HasComponent<ProjectileComponent>(triggerEntity))
            {
                if (EntityManager.HasComponent<AttackComponent>(triggerEntity))
                {
                    var attackCompo = EntityManager.GetComponentData<AttackComponent>(triggerEntity);
                    attackCompo.discard = true;
                    attackCompo.discardBreakable = true;
                    EntityManager.SetComponentData(triggerEntity, attackCompo);
                }

                EntityManager.RemoveComponent<ProjectileComponent>(triggerEntity);
                EntityManager.AddComponentData(triggerEntity,
                    new LifeTimeComponent { lifetime = 1, totalLifetime = 1 });

                if (EntityManager.HasComponent<ParticleSystem>(triggerEntity))
                {
                    var ps = EntityManager.GetComponentObject<ParticleSystem>(triggerEntity);
                    CleanTrail(triggerEntity, ps);
                }

                if (EntityManager.HasComponent<Child>(triggerEntity))
                {
                    var child = EntityManager.GetBuffer<Child>(triggerEntity);

                    for (var i = 0; i < child.Length; i++)
                    {
                        var childEn = child[i].Value;

                        if (!EntityManager.Exists(childEn))
                            continue;


                        if (!EntityManager.HasComponent<ParticleSystem>(childEn))
                            continue;

                        var childPs = EntityManager.GetComponentObject<ParticleSystem>(childEn);
                        CleanTrail(childEn, childPs, 0.3f, 0, Ease.Linear, Ease.Unset, default, () =>
                        {
                            TrailInertia(childEn, 2f, 0.3f, Ease.OutCubic);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern with a shorter 0.2 s trail fade and a 2-unit OutQuart drift; the children
        /// are visited in reverse order.
        /// </summary>
        void CleanParticleSystemTrailIceCrossbow(Entity triggerEntity)
        {
            if (!EntityManager.Exists(triggerEntity))
                return;

            if (EntityManager.HasComponent<ProjectileComponent>(triggerEntity))
            {
                if (EntityManager.HasComponent<AttackComponent>(triggerEntity))
                {
                    var attackCompo = EntityManager.GetComponentData<AttackComponent>(triggerEntity);
                    attackCompo.discard = true;
                    attackCompo.discardBreakable = true;
                    EntityManager.SetComponentData(triggerEntity, attackCompo);
                }

                EntityManager.RemoveComponent<ProjectileComponent>(triggerEntity);
                EntityManager.AddComponentData(triggerEntity,
                    new LifeTimeComponent { lifetime = 1, totalLifetime = 1 });

                if (EntityManager.HasComponent<ParticleSystem>(triggerEntity))
                {
                    var ps = EntityManager.GetComponentObject<ParticleSystem>(triggerEntity);
                    CleanTrail(triggerEntity, ps);
                }

                if (EntityManager.HasComponent<Child>(triggerEntity))
                {
                    var child = EntityManager.GetBuffer<Child>(triggerEntity);

                    for (var i = child.Length - 1; i >= 0; i--)
                    {
                        var childEn = child[i].Value;

                        if (!EntityManager.Exists(childEn))
                            continue;


                        if (!EntityManager.HasComponent<ParticleSystem>(childEn))
                            continue;

                        var childPs = EntityManager.GetComponentObject<ParticleSystem>(childEn);
                        CleanTrail(childEn, childPs, 0.2f, 0, Ease.Linear, Ease.Unset, default, () =>
                        {
                            TrailInertia(childEn, 2f, 0.3f, Ease.OutQuart);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The fade is chosen by the entity's ParticleTrailCleanComponent mode, and only that
        /// mode's callback runs. Emission disables emission and the renderer unless the system
        /// emits by distance. TrailColor tweens a one-minus-alpha value from 0 to 1 over
        /// durationTrail. ColorOverLifeTime tweens alpha from 1 to 0 over
        /// durationColorOverLifetime. Without the component only the emission behaviour applies,
        /// and no callback runs.
        /// </summary>
        void CleanTrail(Entity entity, ParticleSystem ps, float durationTrail = 0, float durationColorOverLifetime = 0,
            Ease easingTrail = Ease.Unset,
            Ease easingColorOverLifetime = Ease.Unset,
            Action additionalEmission = null,
            Action additionalTrail = null,
            Action additionalColorOverLifetime = null)
        {
            if (EntityManager.HasComponent<ParticleTrailCleanComponent>(entity))
            {
                var trailCleanMode = EntityManager.GetComponentData<ParticleTrailCleanComponent>(entity).cleanMode;
                if (trailCleanMode == PartilceKeepTrailCleanMode.Emission)
                {
                    var emission = ps.emission;
                    // Systems whose rateOverDistance constant is positive are left untouched.
                    if (!(emission.rateOverDistance.constant > 0))
                    {
                        emission.enabled = false;
                        var psr = ps.GetComponent<ParticleSystemRenderer>();
                        if (psr)
                        {
                            psr.enabled = false;
                        }
                    }

                    additionalEmission?.Invoke();
                }
                else if (trailCleanMode == PartilceKeepTrailCleanMode.TrailColor)
                {
                    var tweener = DOTween.To(() => { return 0f; }, oneMinusAlpha =>
                            {
                                RGUtility.SetTrailColor(ps, oneMinusAlpha);
                            }, 1, durationTrail)
                        .SetEase(easingTrail)
                        .SetAutoKill(false);
                    _doTweenEcsCleaner.AddCleanDoTween(tweener);
                    additionalTrail?.Invoke();
                }
                else if (trailCleanMode == PartilceKeepTrailCleanMode.ColorOverLifeTime)
                {
                    var tweener = DOTween.To(() =>
                            {
                                return 1f;
                            }, t =>
                            {
                                RGUtility.SetAlphaColorOverLifetime(ps, t);
                            }, 0f, durationColorOverLifetime)
                        .SetEase(easingColorOverLifetime)
                        .SetAutoKill(false);
                    _doTweenEcsCleaner.AddCleanDoTween(tweener);
                    additionalColorOverLifetime?.Invoke();
                }
            }
            else
            {
                var emission = ps.emission;
                if (!(emission.rateOverDistance.constant > 0))
                {
                    emission.enabled = false;
                    var psr = ps.GetComponent<ParticleSystemRenderer>();
                    if (psr)
                    {
                        psr.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Requires ProjectileComponent and AttackComponent on the entity, because GetComponentData
        /// throws when a component is missing. Candidate targets come from ProximitySystem, seeded
        /// from the bounce point.
        /// </summary>
        void Bounces(Entity triggerEntity, float3 triggerPosition)
        {
            if (!EntityManager.Exists(triggerEntity))
            {
                return;
            }

            var targets = ProximitySystem.GetRandomTargets(VectorKit.GetUSeed(triggerPosition),
                triggerPosition, 1f, 10f, 16);

            var proj = EntityManager.GetComponentData<ProjectileComponent>(triggerEntity);

            if (targets.Length > 0)
            {
                var target = targets.Pick();
                // Aims at a picked target, with the offset passed through toPinnedY before
                // normalizing.
                proj.direction = math.normalize((target.position - triggerPosition).toPinnedY());
            }
            else
            {
                // With no candidates, the projectile reverses its direction and adds a random yaw
                // of up to 30 degrees either way, seeded from the entity and the bounce point.
                var random = VectorKit.GetRandom(triggerEntity, triggerPosition);
                proj.direction = math.normalize(
                    math.rotate(
                        quaternion.Euler(0, random.NextFloat(math.radians(-30), math.radians(30)),
                            0),
                        proj.direction * -1));
            }


            // Gives the bounced projectile a fresh range from the bounce point, at least 12 units:
            // a cleanDistance of 8 becomes 12, while 20 stays 20.
            if (proj.changeCleanDistance)
            {
                proj.startPosition = triggerPosition;
                proj.cleanDistance = math.max(proj.cleanDistance, 12f);
            }


            EntityManager.SetComponentData(triggerEntity, proj);
            // Snaps the entity to the bounce point so the new direction starts exactly there.
            EntityManager.SetComponentData(triggerEntity, new Translation { Value = triggerPosition });
            EntityManager.SetComponentData(triggerEntity, new Rotation
            {
                Value = quaternion.LookRotationSafe(proj.direction, math.up())
            });


            var attack = EntityManager.GetComponentData<AttackComponent>(triggerEntity);
            attack.forceOrigin = triggerPosition.toPinnedY();
            // A reduction of 0.25 multiplies damage by 0.75; the clamp makes any reduction of 1 or
            // more zero out the damage.
            if (proj.bounceDamageReduction > 0)
            {
                var v = math.clamp(1f - proj.bounceDamageReduction, 0f, 1f);
                attack.damage *= v;
            }

            EntityManager.SetComponentData(triggerEntity, attack);

            if (EntityManager.HasComponent<SpinningComponent>(triggerEntity))
            {
                var sp = EntityManager.GetComponentData<SpinningComponent>(triggerEntity);
                // Without fixedSpinAxis, the spin axis is perpendicular to both the new direction
                // and up, so the projectile rolls along its new heading.
                sp.axis = sp.fixedSpinAxis ? math.up() : math.cross(proj.direction, math.up());
                EntityManager.SetComponentData(triggerEntity, sp);
            }
        }

        /// <summary>
        /// Keeps the throw flying at half speed. destroyManual stops the job's distance clean-up
        /// from enqueuing it again. Child particles fade via ColorOverLifeTime over 0.2 s, and a
        /// 0.5 s tween then destroys the entity. The delayed destroy is set up only inside the
        /// Child-buffer branch.
        /// </summary>
        private void FadeThrowEntity(Entity triggerEntity)
        {
            if (!EntityManager.Exists(triggerEntity))
            {
                return;
            }

            if (EntityManager.HasComponent<AttackComponent>(triggerEntity))
            {
                var attackCompo = EntityManager.GetComponentData<AttackComponent>(triggerEntity);
                attackCompo.discard = true;
                attackCompo.discardBreakable = true;
                EntityManager.SetComponentData(triggerEntity, attackCompo);
            }

            if (EntityManager.HasComponent<ProjectileComponent>(triggerEntity))
            {
                var pc = EntityManager.GetComponentData<ProjectileComponent>(triggerEntity);
                pc.destroyManual = true;
                pc.speed /= 2;
                EntityManager.SetComponentData(triggerEntity, pc);

                if (EntityManager.HasComponent<Child>(triggerEntity))
                {
                    var child = EntityManager.GetBuffer<Child>(triggerEntity);

                    for (var i = 0; i < child.Length; i++)
                    {
                        var childEn = child[i].Value;
                        if (EntityManager.Exists(childEn))
                        {
                            if (EntityManager.HasComponent<ParticleSystem>(childEn))
                            {
                                var ps = EntityManager.GetComponentObject<ParticleSystem>(childEn);

                                CleanTrail(childEn, ps, 0, 0.2f);
                            }
                        }
                    }

                    // The tweened value is discarded, so this works purely as a 0.5-second timer;
                    // OnComplete re-checks existence because other code may have destroyed the
                    // entity first.
                    var tweener = DOTween.To(() => { return 1f; }, t => { }, 0f, 0.5f)
                        .OnComplete(() =>
                        {
                            if (EntityManager.Exists(triggerEntity))
                            {
                                EntityManager.DestroyEntity(triggerEntity);
                            }
                        })
                        .SetAutoKill(false);
                    _doTweenEcsCleaner.AddCleanDoTween(tweener);
                }
            }
        }

        /// <summary>
        /// Kinds of deferred work carried by ProjectileTrigger; the job writes one kind per record
        /// and HandleJobComplete dispatches on it.
        /// </summary>
        public enum ProjectileTriggerType
        {
            Impact,
            Bounces,
            ParticleSystemClean,
            InvokeEvent,
            ParticleSystemKeepTrail,
            Homing,
            FadeThrow,
            InvokePhysicsEvent
        }

        /// <summary>
        /// Bernstein form of a cubic Bézier: t = 0 returns p0, t = 1 returns p3, and t = 0.5
        /// weights the four points 0.125, 0.375, 0.375 and 0.125. Callers pass p2 and p3 of the
        /// component as the inner control points.
        /// </summary>
        public static float3 CalculateCubicBezierPoint(float t, float3 p0, float3 p1, float3 p2, float3 p3)
        {
            var u = 1 - t;
            var tt = t * t;
            var uu = u * u;
            var uuu = uu * u;
            var ttt = tt * t;

            return uuu * p0 +
                   3 * uu * t * p1 +
                   3 * u * tt * p2 +
                   ttt * p3;
        }

        /// <summary>
        /// Hamilton product lhs * rhs, built with the x, y, z, w constructor order; the resulting
        /// rotation applies rhs first, then lhs.
        /// </summary>
        public static quaternion QuaternionMultiple(quaternion lhs, quaternion rhs)
        {
            return new quaternion(lhs.value.w * rhs.value.x + lhs.value.x * rhs.value.w + lhs.value.y * rhs.value.z -
                                  lhs.value.z * rhs.value.y,
                lhs.value.w * rhs.value.y + lhs.value.y * rhs.value.w + lhs.value.z * rhs.value.x -
                lhs.value.x * rhs.value.z,
                lhs.value.w * rhs.value.z + lhs.value.z * rhs.value.w + lhs.value.x * rhs.value.y -
                lhs.value.y * rhs.value.x,
                lhs.value.w * rhs.value.w - lhs.value.x * rhs.value.x - lhs.value.y * rhs.value.y -
                lhs.value.z * rhs.value.z);
        }

        /// <summary>
        /// Payload of OnCleanDistanceEvent, filled from the projectile's AttackComponent and the
        /// position and direction recorded by the job.
        /// </summary>
        public struct CleanDistanceEventData
        {
            public int itemInstanceID;
            public float3 entityPosition;
            public float3 projectileDirection;
        }

        /// <summary>
        /// Payload of OnHitGroundPhysicsEvent; it carries the live entity, because that handler
        /// does not destroy it.
        /// </summary>
        public struct HitGroundPhysicsEventData
        {
            public int itemInstanceID;
            public Entity projectileEntity;
            public float3 projectilePosition;
        }

        /// <summary>
        /// Unmanaged record, so Burst code can enqueue it. Each producer fills only the fields its
        /// trigger type needs, and the rest keep default values.
        /// </summary>
        public struct ProjectileTrigger
        {
            public ProjectileTriggerType triggerType;
            public ProjectileParticleKeepTrail particleKeepTrail;
            public Entity entity;
            public ImpactType impactType;
            public float3 position;
            public float3 direction;
        }
    }
}
