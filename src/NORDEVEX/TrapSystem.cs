/*
 * Drives trap props in an ECS world that rise, spin and sink. A parallel job advances each trap
 * entity's timers and height animation, and a main-thread callback turns what the job reported
 * into component changes, VFX toggles, sounds and spawned objects. OnCreate builds two lookup maps
 * from resource manifests, which the job only reads: animation stream blobs keyed by animation
 * type, and trap settings keyed by trap ID. The job writes two native queues through parallel
 * writers: InteractiveEvent for state and effect changes, and TrapInfo for spawns and blocks.
 * HandleJobComplete drains both queues after the job's handle is given to TaskMasterSystem, and
 * nothing runs until Resolve has fetched the providers from the shared container.
 */
using DG.Tweening;
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public partial class TrapSystem : SystemBase, IDynamicResolveSystem
    {
        /// <summary>
        /// Animation stream blobs keyed by (int)StreamAnimationType and filled in OnCreate;
        /// OnDestroy disposes each blob before the map itself.
        /// </summary>
        private NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> _streamHashMap;
        /// <summary>
        /// Per-trap settings copied out of the manifest into a blittable struct so the job can read
        /// them; the job and HandleJobComplete index it by casting a trap's TrapID to int.
        /// </summary>
        private NativeParallelHashMap<int, TrapDataAccess> _trapDataAccess;
        private IGameStateProvider _gameStateProvider;
        private IHeroPositionProvider _positionProvider;
        private IHeroSystemStat _statProvider;
        private ITrapManager _trapManager;
        /// <summary>
        /// Filled in parallel by the job and drained on the main thread by HandleJobComplete,
        /// before itemEntityBuffer.
        /// </summary>
        private NativeQueue<InteractiveEvent> activeTrapQueue;
        /// <summary>
        /// Spawn and block requests from the job, drained in HandleJobComplete after all events
        /// have been handled.
        /// </summary>
        private NativeQueue<TrapInfo> itemEntityBuffer;
        private TaskMasterSystem _taskMasterSystem;
        /// <summary>
        /// Gates OnUpdate: false until Resolve runs and again after UnResolve, so the providers are
        /// never read while unset.
        /// </summary>
        private bool _resolved;
        /// <summary>
        /// Message from the job to HandleJobComplete. For DoubleWheelsTrap, resetState restarts the
        /// spin and timers, enableVFX picks the VFX branch, and controlRotation picks ControlSpin
        /// over RotateOrigin; angle is a multiple of 90 degrees, or 0.
        /// </summary>
        public struct InteractiveEvent
        {
            public readonly TrapID trapID;
            public Entity entity;
            public readonly bool controlRotation;
            public readonly bool enableVFX;
            public readonly bool resetState;
            public readonly float angle;

            public InteractiveEvent(TrapID trapID, Entity entity, bool controlRotation, bool enableVFX, bool resetState, float angle)
            {
                this.trapID = trapID;
                this.entity = entity;
                this.controlRotation = controlRotation;
                this.enableVFX = enableVFX;
                this.resetState = resetState;
                this.angle = angle;
            }
        }
        /// <summary>
        /// Raised from HandleJobComplete for every event whose trap is not DoubleWheelsTrap;
        /// DoubleWheelsTrap events are handled in place and are not passed on.
        /// </summary>
        public event Action<InteractiveEvent> OnInteractiveTrap;
        public void UnResolve()
        {
            _resolved = false;
        }

        /// <summary>
        /// Fetches the four providers from the shared container and enables updates; OnUpdate does
        /// no work until this has run.
        /// </summary>
        public void Resolve()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _statProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroSystemStat>();
            _trapManager = CoreLifetimeScope.SharedContainer.Resolve<ITrapManager>();
            _resolved = true;
        }

        protected override void OnCreate()
        {
            // Both queues and both maps are Persistent allocations owned by this system until
            // OnDestroy.
            activeTrapQueue = new NativeQueue<InteractiveEvent>(Allocator.Persistent);
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            var animationManifest = Resources.Load<AnimationStreamManifest>("Manifests/AnimationStreamManifest");
            itemEntityBuffer = new NativeQueue<TrapInfo>(Allocator.Persistent);
            _trapDataAccess = new NativeParallelHashMap<int, TrapDataAccess>(20, Allocator.Persistent);
            _streamHashMap = new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>>(
                animationManifest.streamDescriptions.Count, Allocator.Persistent);

            // Each manifest entry becomes one blob holding its speed and its scale samples, with
            // frameCount equal to the number of samples, keyed by its animation type.
            foreach (var data in animationManifest.v3trapStreamDescriptions)
            {
                BlobBuilder builder = new BlobBuilder(Allocator.TempJob);
                ref var desc = ref builder.ConstructRoot<NativeAnimationStreamDesc>();
                desc.speed = data.speed;
                int scalesCount = data.scaleStream.stream.Length;
                desc.frameCount = scalesCount;
                BlobBuilderArray<float> scaleBuilder = builder.Allocate(ref desc.scaleStream, scalesCount);
                float[] scales = data.scaleStream.stream;
                for (int i = 0; i < scalesCount; i++)
                {
                    scaleBuilder[i] = scales[i];
                }
                var assetRef = builder.CreateBlobAssetReference<NativeAnimationStreamDesc>(Allocator.Persistent);
                _streamHashMap[(int)data.animationType] = assetRef;
                // The builder is only scratch space; the blob made by CreateBlobAssetReference
                // lives on until OnDestroy.
                builder.Dispose();
            }

            var trapDataManifest = Resources.Load<TrapDataManifest>("Manifests/TrapDataManifest");
            foreach (var data in trapDataManifest.trapList)
            {
                var dataAccess = new TrapDataAccess()
                {
                    posYRemap = data.posYRemap,
                    radius = data.radius,
                    cooldown = data.cooldown,
                    durationAct = data.actionTime,
                    additionalDuration = data.additionalDuration,
                    defaultScale = data.defaultScale,
                    height = data.height,
                    hasBlock = data.hasBlock,
                    angle = data.angle,
                    activationType = data.activationType,
                    shape = data.shape,
                    soundID = data.soundID,
                };
                // The key is (int)trapID, matching the cast the job uses to look up a trap's
                // settings.
                _trapDataAccess[(int)data.trapID] = dataAccess;
            }
        }

        protected override void OnDestroy()
        {
            // Blob references need their own Dispose; disposing the map alone would leave them
            // allocated.
            foreach (var value in _streamHashMap)
            {
                value.Value.Dispose();
            }
            _streamHashMap.Dispose();
            activeTrapQueue.Dispose();
            itemEntityBuffer.Dispose();
            _trapDataAccess.Dispose();
        }

        protected override void OnUpdate()
        {
            // Checked before any provider is touched, since the providers are null until Resolve.
            if (!_resolved) return;
            var deltatime = Time.DeltaTime;
            // Copied into locals so the lambda captures the maps and values rather than the system
            // instance.
            var streamHashMap = _streamHashMap;
            var trapDataAccess = _trapDataAccess;
            if (_gameStateProvider.IsGameEnded) return;
            var targetPos = _positionProvider.TargetPosition3;
            var heroDead = _statProvider.IsHeroDead;
            var eventActiveTrap = activeTrapQueue.AsParallelWriter();
            // Parallel writers let every job thread enqueue without locking; nothing is dequeued
            // until HandleJobComplete.
            var itemEnBuffer = itemEntityBuffer.AsParallelWriter();

            // Runs in parallel over every entity with TrapComponent, Translation and Rotation; the
            // two maps are read-only and each pass writes only the entity it is processing.
            Dependency = Entities.ForEach((Entity en, int entityInQueryIndex,
            ref TrapComponent tc,
            ref Translation trans,
            ref Rotation rot) =>
            {
                // Entities with appearAnimationType None are skipped. The rise and reverse helpers
                // set None when their stream is missing from the map, which turns the trap off for
                // good.
                if (tc.appearAnimationType != StreamAnimationType.None)
                {
                    var dataAccess = trapDataAccess[(int)tc.trapID];
                    // AutoByTime cycle: wait out timer in Idle, rise, stay in Move for
                    // actionTimer, then either sink or, while tryRotateToOrigin is set, run
                    // additionalTimer until HandleJobComplete clears that flag. Sinking back to
                    // Idle restarts timer at cooldown.
                    if (dataAccess.activationType == TrapActivationType.AutoByTime)
                    {
                        // Counts down only while positive, so it stops just below zero instead of
                        // running far negative.
                        if (tc.timer > 0)
                        {
                            tc.timer -= deltatime;
                        }

                        // triggerByHeight is armed from HandleJobComplete, by the reset event for
                        // DoubleWheelsTrap and by the sink-end event for Spike4. It fires once
                        // when y reaches the settings' height, and the item lets HandleJobComplete
                        // add a block or cast spikes.
                        if (tc.triggerByHeight)
                        {
                            if (trans.Value.y >= dataAccess.height)
                            {
                                tc.triggerByHeight = false;
                                itemEnBuffer.Enqueue(new TrapInfo()
                                {
                                    entity = en,
                                    id = tc.trapID,
                                    endProcess = false,
                                    entityInQueryIndex = entityInQueryIndex,
                                    hasBlock = dataAccess.hasBlock,
                                    isHeightTrigger = true,
                                });
                            }
                        }

                        if (tc.timer <= 0)
                        {
                            // When the rise completes, PlayAnimationStream sets state Move and
                            // trigger, and the Move block below then runs in the same pass, so
                            // actionTimer starts counting at once.
                            if (tc.currentState == TrapState.Idle)
                            {
                                PlayAnimationStream(ref streamHashMap, ref tc, ref trans, deltatime, in dataAccess);
                                if (tc.trigger)
                                {
                                    // pick a random angle as a multiple of 90 degrees, with the multiplier taken from the min/max range in the trap data
                                    var seed = (uint)(trans.Value.GetHashCode() + en.GetHashCode() + entityInQueryIndex);
                                    var random = new Unity.Mathematics.Random();

                                    // Unity.Mathematics.Random rejects a zero seed, so 0 is
                                    // replaced with 1.
                                    random.InitState(seed == 0 ? 1 : seed);
                                    // NextInt excludes its upper bound: with angle (1, 4) the
                                    // multiplier is 1, 2 or 3, giving 90, 180 or 270.
                                    var angle = random.NextInt((int)dataAccess.angle.x, (int)dataAccess.angle.y) * 90;

                                    // Rise event with controlRotation, enableVFX and resetState
                                    // all true; for DoubleWheelsTrap it starts ControlSpin, shows
                                    // the VFX and sets actionTimer from the angle.
                                    eventActiveTrap.Enqueue(new InteractiveEvent(tc.trapID, en, true, true, true, angle));
                                    // This item leaves hasBlock false, so for DoubleWheelsTrap it
                                    // passes the block cases in HandleJobComplete and reaches the
                                    // fire spawn.
                                    itemEnBuffer.Enqueue(new TrapInfo()
                                    {
                                        entity = en,
                                        id = tc.trapID,
                                        endProcess = false,
                                        entityInQueryIndex = entityInQueryIndex,
                                        angle = angle
                                    });
                                    // Cleared so the rise event and item go out once per rise.
                                    tc.trigger = false;
                                }
                            }

                            if (tc.currentState == TrapState.Move)
                            {
                                tc.actionTimer -= deltatime;
                                if (tc.actionTimer <= 0)
                                {
                                    // Held at 0 while Move waits for the sink or the additional
                                    // phase.
                                    tc.actionTimer = 0;
                                    // HandleJobComplete sets tryRotateToOrigin on a reset event
                                    // and clears it when additionalTimer has run out, so a
                                    // DoubleWheelsTrap sinks only after its additional phase.
                                    if (!tc.tryRotateToOrigin)
                                    {
                                        PlayDownAnimation(ref streamHashMap, ref tc, ref trans, deltatime, in dataAccess);
                                        if (tc.trigger)
                                        {
                                            // Sink-end event with only resetState true. For
                                            // DoubleWheelsTrap it resets the spin to RotateOrigin
                                            // with angle 0 and turns the VFX off; for Spike4 it
                                            // re-arms triggerByHeight.
                                            eventActiveTrap.Enqueue(new InteractiveEvent(tc.trapID, en, false, false, true, 0));
                                            tc.trigger = false;
                                            // endProcess lets HandleJobComplete remove the block
                                            // that the height item added.
                                            itemEnBuffer.Enqueue(new TrapInfo()
                                            {
                                                entity = en,
                                                id = tc.trapID,
                                                endProcess = true,
                                                entityInQueryIndex = entityInQueryIndex,
                                                hasBlock = dataAccess.hasBlock,
                                            });
                                        }
                                    }
                                    else
                                    {
                                        // HandleJobComplete sets additionalTimer to
                                        // additionalDuration.y on each reset event.
                                        tc.additionalTimer -= deltatime;
                                        if (tc.additionalTimer <= 0)
                                        {
                                            // Enqueued on every pass while additionalTimer is at
                                            // or below zero and tryRotateToOrigin stays set.
                                            // HandleJobComplete clears the flag on the first one
                                            // it handles, locks the spin and stops the sound.
                                            eventActiveTrap.Enqueue(new InteractiveEvent(tc.trapID, en, false, false, false, 0));
                                        }
                                        else
                                        {
                                            // triggerAdditionalAction makes the start-of-phase
                                            // event go out once; the reset event clears it again.
                                            if (!tc.triggerAdditionalAction)
                                            {
                                                tc.triggerAdditionalAction = true;
                                                // For DoubleWheelsTrap, this event with enableVFX
                                                // and no reset starts the VFX scale-down.
                                                eventActiveTrap.Enqueue(new InteractiveEvent(tc.trapID, en, false, true, false, 0));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (dataAccess.activationType == TrapActivationType.ByDistance)
                    {
                        // A return inside the lambda skips only this entity, so distance traps
                        // stay still while the hero is dead.
                        if (heroDead) return;
                        float3 pos = trans.Value;
                        float distance;
                        // Distance is measured in the hero's plane from a point offset by 2 on x
                        // and z; HandleJobComplete applies the same offset to spawn positions.
                        pos.y = targetPos.y;
                        pos.x += 2;
                        pos.z += 2;
                        distance = math.distance(pos, targetPos);
                        // Unlike AutoByTime, this counts down on every pass, so an approach long
                        // after the last event finds the cooldown already spent.
                        tc.timer -= deltatime;

                        var triggerWithTraps = false;
                        if (dataAccess.shape == TrapShape.Circle)
                        {
                            // Circle uses a strict test: with radius 3, a distance of 2.9 triggers
                            // and 3 does not.
                            triggerWithTraps = distance < dataAccess.radius;
                        }
                        else if (dataAccess.shape == TrapShape.Diamond)
                        {
                            // Each axis is tested on its own: both the x and the z distance must
                            // be under radius.
                            var dx = math.abs(pos.x - targetPos.x);
                            var dz = math.abs(pos.z - targetPos.z);
                            if (dx < dataAccess.radius && dz < dataAccess.radius)
                            {
                                triggerWithTraps = true;
                            }
                        }

                        // PlayAnimationStream sets trigger when the rise finishes, and
                        // InverseAnimation clears it at frame 0. A trap therefore rises once per
                        // approach and stays up while the hero stays inside.
                        if (triggerWithTraps && !tc.trigger)
                        {
                            PlayAnimationStream(ref streamHashMap, ref tc, ref trans, deltatime, in dataAccess);

                            // Re-enables the reverse steps for when the hero leaves.
                            tc.triggerAdditionalAction = false;
                            // Fires only if the cooldown has run out by the pass on which the rise
                            // completes. Otherwise trigger stays set with no event until the trap
                            // sinks and rises again. Example: after an event resets timer to 3, a
                            // rise that finishes 2 s later sends nothing.
                            if (tc.timer <= 0 && tc.trigger)
                            {
                                tc.timer = dataAccess.cooldown;
                                // ByDistance events carry all flags false; for traps other than
                                // DoubleWheelsTrap they reach OnInteractiveTrap, and RockBreak or
                                // IcicleBreak also play the trap's sound.
                                eventActiveTrap.Enqueue(new InteractiveEvent(tc.trapID, en, false, false, false, 0));
                                // With hasBlock and isHeightTrigger false, this item spawns a
                                // falling trap for RockBreak or IcicleBreak.
                                itemEnBuffer.Enqueue(new TrapInfo()
                                {
                                    entity = en,
                                    id = tc.trapID,
                                    endProcess = false,
                                    entityInQueryIndex = entityInQueryIndex,
                                    hasBlock = false,
                                    isHeightTrigger = false,
                                });
                            }
                        }

                        // Only after the hero is out of the trap's shape does the trap sink back
                        // (a circle test here would sink a Diamond trap at the corners it rises at).
                        // triggerAdditionalAction is set once the reverse animation reaches frame
                        // 0, which ends further reverse steps until the trap rises again.
                        if (!triggerWithTraps)
                        {
                            if (!tc.triggerAdditionalAction)
                            {
                                InverseAnimation(ref streamHashMap, ref tc, ref trans, deltatime, in dataAccess);
                            }
                        }
                    }
                }
            }).WithReadOnly(streamHashMap)
            .WithReadOnly(trapDataAccess)
            .ScheduleParallel(Dependency);

            // Hands the job handle and HandleJobComplete to TaskMasterSystem; the queues the job
            // fills are read only in that callback.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        /// <summary>
        /// Main-thread half: applies the job's events, then its items, through EntityManager. Each
        /// entity is checked with Exists before use, since it may be gone by the time its event is
        /// read.
        /// </summary>
        private void HandleJobComplete()
        {
            while (activeTrapQueue.TryDequeue(out InteractiveEvent interactiveEvent))
            {
                // DoubleWheelsTrap keeps its spin and VFX on its first child, which is handled
                // only if it carries SpinningComponent.
                if (interactiveEvent.trapID == TrapID.DoubleWheelsTrap)
                {
                    if (EntityManager.Exists(interactiveEvent.entity))
                    {
                        if (EntityManager.HasComponent<TrapComponent>(interactiveEvent.entity))
                        {
                            var trapAccess = _trapDataAccess[(int)interactiveEvent.trapID];
                            var tc = EntityManager.GetComponentData<TrapComponent>(interactiveEvent.entity);
                            var children = EntityManager.GetBuffer<Child>(interactiveEvent.entity);

                            if (children.Length > 0)
                            {
                                var childEntity = children[0].Value;
                                if (EntityManager.Exists(childEntity))
                                {
                                    if (EntityManager.HasComponent<SpinningComponent>(childEntity))
                                    {
                                        var childRot = EntityManager.GetComponentData<Rotation>(childEntity);
                                        var spinningCom = EntityManager.GetComponentData<SpinningComponent>(childEntity);
                                        // End of the additional phase, from the all-false event
                                        // once additionalTimer has run out: the spin is locked,
                                        // the sound stops, and clearing tryRotateToOrigin lets the
                                        // job sink the trap.
                                        if (tc.additionalTimer <= 0 && !interactiveEvent.enableVFX && !interactiveEvent.resetState)
                                        {
                                            tc.tryRotateToOrigin = false;
                                            spinningCom.spinPattern = SpinPattern.LockSpin;
                                            EntityManager.SetComponentData(interactiveEvent.entity, tc);
                                            EntityManager.SetComponentData(childEntity, spinningCom);
                                            _trapManager.StopSound(tc.trapID);
                                        }
                                        else
                                        {
                                            if (interactiveEvent.resetState)
                                            {
                                                // Reset event, sent at rise and at sink end. Spin
                                                // time is one durationAct per 90 degrees: angle 270
                                                // with durationAct 0.5 gives floor(3) * 0.5 = 1.5 s,
                                                // replacing the actionTimer that PlayAnimationStream
                                                // set.
                                                tc.additionalTimer = trapAccess.additionalDuration.y;
                                                tc.tryRotateToOrigin = true;
                                                tc.triggerByHeight = true;
                                                tc.triggerAdditionalAction = false;
                                                tc.actionTimer = math.floor(interactiveEvent.angle / 90) * trapAccess.durationAct;
                                                EntityManager.SetComponentData(interactiveEvent.entity, tc);

                                                spinningCom.timer = math.floor(interactiveEvent.angle / 90) * trapAccess.durationAct;
                                                spinningCom.startRots = childRot.Value;
                                                spinningCom.speed = 1;
                                                spinningCom.duration = math.floor(interactiveEvent.angle / 90) * trapAccess.durationAct;
                                                // Only rise events set controlRotation, so a rise
                                                // gives ControlSpin and a sink end gives
                                                // RotateOrigin.
                                                spinningCom.spinPattern = interactiveEvent.controlRotation ? SpinPattern.ControlSpin : SpinPattern.RotateOrigin;
                                                // The sign follows rotateSpeed: angle 180 stays 180
                                                // when rotateSpeed > 0 and becomes -180 otherwise.
                                                spinningCom.angle = tc.rotateSpeed > 0 ? math.abs(interactiveEvent.angle) : math.abs(interactiveEvent.angle) * - 1;
                                                EntityManager.SetComponentData(childEntity, spinningCom);
                                            }

                                            // Passed on to the VFX as a float3 with all axes
                                            // equal: radius 2 and defaultScale 4 give 1.01 * 2 / 4
                                            // = 0.505.
                                            var startScale = ((1.01f * trapAccess.radius) / trapAccess.defaultScale);
                                            // The enableVFX event sent at the start of the
                                            // additional phase, without reset, scales the effects
                                            // down. An event without enableVFX, such as the
                                            // sink-end reset, turns the emitters off, and the rise
                                            // event with both flags turns them on and scales them
                                            // up.
                                            if (!interactiveEvent.resetState && interactiveEvent.enableVFX)
                                            {
                                                SetScaleVFX(childEntity, false, true, true, trapAccess.additionalDuration, startScale);
                                            }
                                            else if (!interactiveEvent.enableVFX)
                                            {
                                                FireTrapConfigVFX(childEntity, false);
                                            }
                                            else
                                            {
                                                FireTrapConfigVFX(childEntity, true);
                                                SetScaleVFX(childEntity, true, false, true, trapAccess.additionalDuration, startScale);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (interactiveEvent.trapID == TrapID.Spike4)
                    {
                        if (EntityManager.Exists(interactiveEvent.entity))
                        {
                            // The sink-end event (resetState without controlRotation) re-arms
                            // Spike4's height trigger, so its next rise casts spikes again.
                            if (EntityManager.HasComponent<TrapComponent>(interactiveEvent.entity) && !interactiveEvent.controlRotation && interactiveEvent.resetState)
                            {
                                var tc = EntityManager.GetComponentData<TrapComponent>(interactiveEvent.entity);
                                tc.triggerByHeight = true;
                                EntityManager.SetComponentData(interactiveEvent.entity, tc);
                            }
                        }
                    }

                    if (interactiveEvent.trapID == TrapID.RockBreak || interactiveEvent.trapID == TrapID.IcicleBreak)
                    {
                        var trapAccess = _trapDataAccess[(int)interactiveEvent.trapID];
                        _trapManager.PlaySoundSFX(trapAccess.soundID);
                    }
                    // Every event for a trap other than DoubleWheelsTrap reaches subscribers,
                    // including the ones handled just above.
                    OnInteractiveTrap?.Invoke(interactiveEvent);
                }
            }

            // Despite the name, this is the EntityManager itself; changes apply directly, not
            // through a command buffer.
            var ecb = EntityManager;
            while (itemEntityBuffer.TryDequeue(out var item))
            {
                // Settings are read before the Exists check, so every dequeued item's ID has to be
                // in the map.
                var trapAccess = _trapDataAccess[(int)item.id];
                if (EntityManager.Exists(item.entity))
                {
                    float3 position = ecb.GetComponentData<Translation>(item.entity).Value;
                    quaternion rotation = ecb.GetComponentData<Rotation>(item.entity).Value;
                    // Ground-level spawn point, offset by 2 on x and z like the distance test in
                    // the job.
                    position.y = 0;
                    position.x += 2;
                    position.z += 2;
                    if (item.id == TrapID.Spike4)
                    {
                        // Only the height item casts spikes; other Spike4 items are dropped.
                        if (item.isHeightTrigger)
                        {
                            _trapManager.SpawnSpikesCasting(item.id, position, rotation);
                        }
                    }
                    else
                    {
                        if (item.id == TrapID.DoubleWheelsTrap)
                        {
                            // The height item carries the settings' hasBlock and adds a block, and
                            // the sink-end item carries endProcess and removes it. Neither goes on
                            // to spawn fire.
                            if (item.hasBlock && !item.endProcess)
                            {
                                _trapManager.AddVectorBlock(position, item.entityInQueryIndex, item.id);
                                continue;
                            }
                            else if (item.endProcess && item.hasBlock)
                            {
                                _trapManager.RemoveVectorBlock(position, item.entityInQueryIndex);
                                continue;
                            }

                            // Fire traps spawn 1.25 above the ground point.
                            position.y = 1.25f;

                            var tc = ecb.GetComponentData<TrapComponent>(item.entity);
                            var buffer = ecb.GetBuffer<Child>(item.entity);
                            var ce = buffer[0].Value;
                            var right = quaternion.identity;
                            if (ecb.Exists(ce))
                            {
                                right = ecb.GetComponentData<Rotation>(ce).Value;
                            }
                            // One durationAct per 90 degrees, matching the spin time from the
                            // reset event: angle -180 with durationAct 0.5 gives 1 s.
                            var spinDuration = math.floor(math.abs(item.angle) / 90) * trapAccess.durationAct;
                            // Starts the controllable sound that the all-false end event later
                            // stops with StopSound.
                            _trapManager.ControllableSound(trapAccess.soundID, true, tc.trapID);
                            // Two fire traps point in opposite directions along the child's back
                            // and forward axes under its current rotation, which falls back to
                            // identity if the child no longer exists.
                            _trapManager.SpawnFireTrap(item.id, position, math.mul(right.value, math.back()), spinDuration, tc.rotateSpeed, item.angle);
                            _trapManager.SpawnFireTrap(item.id, position, math.mul(right.value, math.forward()), spinDuration, tc.rotateSpeed, item.angle);

                        }

                        if (item.id == TrapID.IcicleBreak || item.id == TrapID.RockBreak)
                        {
                            _trapManager.SpawnFallingTrap(item.id, position);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Advances the rise stream and writes y. A missing stream sets appearAnimationType to
        /// None, so the job skips the entity from then on. Example: speed 30 with frameCount 16
        /// passes frame 15 after 0.5 s. That pass sets Move, actionTimer = durationAct and trigger,
        /// and resets secondFrame for the sink. displayFrame is not reset, and sampling clamps it
        /// to the last frame.
        /// </summary>
        private static void PlayAnimationStream(ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> streamHashMap,
            ref TrapComponent tc, ref Translation trans, float delta, in TrapDataAccess dataAccess)
        {
            if (!streamHashMap.ContainsKey((int)tc.appearAnimationType))
            {
                tc.appearAnimationType = StreamAnimationType.None;
                return;
            }
            ref var animationStreamRes = ref streamHashMap[(int)tc.appearAnimationType].Value;
            tc.displayFrame += delta * animationStreamRes.speed;
            if (tc.displayFrame > animationStreamRes.frameCount - 1)
            {
                tc.secondFrame = 0;
                tc.actionTimer = dataAccess.durationAct;
                tc.currentState = TrapState.Move;
                tc.trigger = true;
            }
            AnimationStreamDesc(ref tc, ref trans, ref animationStreamRes, in dataAccess);
        }

        /// <summary>
        /// Runs the rise stream backwards for distance traps. At frame 0 it clears trigger so the
        /// trap can rise again, and it sets triggerAdditionalAction so the job stops calling it
        /// until the next rise.
        /// </summary>
        private static void InverseAnimation(ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> streamHashMap,
            ref TrapComponent tc, ref Translation trans, float delta, in TrapDataAccess dataAccess)
        {
            if (!streamHashMap.ContainsKey((int)tc.appearAnimationType))
            {
                tc.appearAnimationType = StreamAnimationType.None;
                return;
            }
            ref var animationStreamRes = ref streamHashMap[(int)tc.appearAnimationType].Value;
            tc.displayFrame -= delta * animationStreamRes.speed;
            if (tc.displayFrame < 0)
            {
                tc.displayFrame = 0;
                if (tc.trigger)
                {
                    tc.trigger = false;
                }
                tc.triggerAdditionalAction = true;
            }
            AnimationStreamDesc(ref tc, ref trans, ref animationStreamRes, in dataAccess);
        }

        /// <summary>
        /// Plays the sink stream on secondFrame. At its end the trap returns to Idle with timer =
        /// cooldown, displayFrame returns to 0 so the next rise starts at the first sample, and
        /// trigger is set so the job sends the sink-end event.
        /// </summary>
        private static void PlayDownAnimation(ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> streamHashMap,
            ref TrapComponent tc, ref Translation trans, float delta, in TrapDataAccess dataAccess)
        {
            if (!streamHashMap.ContainsKey((int)tc.secondAnimationType))
            {
                // Like the other helpers, a missing stream clears the type it checked; the trap
                // then stays in Move instead of sinking.
                tc.secondAnimationType = StreamAnimationType.None;
                return;
            }
            ref var animationStreamRes = ref streamHashMap[(int)tc.secondAnimationType].Value;
            tc.secondFrame += delta * animationStreamRes.speed;
            if (tc.secondFrame > animationStreamRes.frameCount - 1)
            {
                tc.displayFrame = 0;
                tc.timer = dataAccess.cooldown;
                tc.currentState = TrapState.Idle;
                tc.trigger = true;
            }
            AnimationStreamDesc2(ref tc, ref trans, ref animationStreamRes, in dataAccess);
        }

        /// <summary>
        /// Samples the rise stream at displayFrame by linear interpolation, changing only y.
        /// Example: frame 3.4 of 10 gives frames 3 and 4, t = 0.4, then remaps between the stream's
        /// first and last samples. Samples 0 to 1 onto posYRemap (-2, 0) turn a value of 0.5 into
        /// -1.
        /// </summary>
        private static void AnimationStreamDesc(ref TrapComponent tc, ref Translation trans, ref NativeAnimationStreamDesc desc, in TrapDataAccess dataAccess)
        {
            float floatFrame = math.clamp(tc.displayFrame, 0, desc.frameCount - 1);
            int minFrame = (int)math.max(0, math.floor(floatFrame));
            int maxFrame = (int)math.min(desc.frameCount - 1, minFrame + 1);
            // At the last frame, min and max are equal and lerpT is 0, so unlerp never divides by
            // zero.
            float lerpT = minFrame == maxFrame ? 0 : math.unlerp(minFrame, maxFrame, floatFrame);
            var value1 = desc.scaleStream[minFrame];
            var value2 = desc.scaleStream[maxFrame];
            float3 value = trans.Value;
            var lengthResult = math.lerp(value1, value2, lerpT);
            // The sampled value is mapped from the stream's first and last values onto posYRemap x
            // to y. If the first and last values are equal, remap would divide by zero, so the
            // trap stays at the start of its range.
            value.y = desc.scaleStream[0] == desc.scaleStream[desc.frameCount - 1] ? dataAccess.posYRemap.x : math.remap(desc.scaleStream[0], desc.scaleStream[desc.frameCount - 1], dataAccess.posYRemap.x, dataAccess.posYRemap.y, lengthResult);
            trans.Value = value;
        }

        /// <summary>
        /// Same sampling on secondFrame, but mapping onto posYRemap.y back to x, so the sink starts
        /// at the height where the rise ends. With equal first and last samples, y is held at
        /// posYRemap.y.
        /// </summary>
        private static void AnimationStreamDesc2(ref TrapComponent tc, ref Translation trans, ref NativeAnimationStreamDesc desc, in TrapDataAccess dataAccess)
        {
            float floatFrame = math.clamp(tc.secondFrame, 0, desc.frameCount - 1);
            int minFrame = (int)math.max(0, math.floor(floatFrame));
            int maxFrame = (int)math.min(desc.frameCount - 1, minFrame + 1);
            float lerpT = minFrame == maxFrame ? 0 : math.unlerp(minFrame, maxFrame, floatFrame);
            var value1 = desc.scaleStream[minFrame];
            var value2 = desc.scaleStream[maxFrame];
            float3 value = trans.Value;
            var lengthResult = math.lerp(value1, value2, lerpT);
            value.y = desc.scaleStream[0] == desc.scaleStream[desc.frameCount - 1] ? dataAccess.posYRemap.y : math.remap(desc.scaleStream[0], desc.scaleStream[desc.frameCount - 1], dataAccess.posYRemap.y, dataAccess.posYRemap.x, lengthResult);
            trans.Value = value;
        }

        /// <summary>
        /// Toggles emission and renderer on a ParticleSystem attached as a managed component;
        /// systems with a constant rateOverDistance above 0 are left as they are.
        /// </summary>
        private void EnableVFX(Entity entity, bool enable)
        {
            if (EntityManager.HasComponent<ParticleSystem>(entity))
            {
                var ps = EntityManager.GetComponentObject<ParticleSystem>(entity);
                var emission = ps.emission;
                if (emission.rateOverDistance.constant > 0) return;
                emission.enabled = enable;
                var psr = ps.GetComponent<ParticleSystemRenderer>();
                if (psr)
                {
                    psr.enabled = enable;
                }
            }
        }

        /// <summary>
        /// Toggles emitters on each direct child of the given entity and on each of that child's
        /// own children, but not on the entity itself. The Child buffer of every direct child is
        /// read.
        /// </summary>
        private void FireTrapConfigVFX(Entity childEntity, bool enableVFX)
        {
            var buffer = EntityManager.GetBuffer<Child>(childEntity);
            for (int i = 0; i < buffer.Length; i++)
            {
                var ce = buffer[i].Value;
                var sons = EntityManager.GetBuffer<Child>(ce);
                EnableVFX(ce, enableVFX);
                for (int j = 0; j < sons.Length; j++)
                {
                    EnableVFX(sons[j].Value, enableVFX);
                }
            }
        }

        /// <summary>
        /// Configures ScaleUpDownComponent on the existing direct children that carry it.
        /// duration.x is the scale-up time and duration.y the scale-down time. currentTime starts
        /// at the one for the chosen direction, e.g. (0.3, 0.8) with scaleUp gives 0.3.
        /// </summary>
        private void SetScaleVFX(Entity childEntity, bool scaleUp, bool scaleDown, bool canScale, float2 duration, float3 startScale)
        {
            var buffer = EntityManager.GetBuffer<Child>(childEntity);
            for (int i = 0; i < buffer.Length; i++)
            {
                var ce = buffer[i].Value;
                if (EntityManager.Exists(ce))
                {
                    if (EntityManager.HasComponent<ScaleUpDownComponent>(ce))
                    {
                        var scaleUpDownCom = EntityManager.GetComponentData<ScaleUpDownComponent>(ce);
                        scaleUpDownCom.scaleDown = scaleDown;
                        scaleUpDownCom.scaleUp = scaleUp;
                        scaleUpDownCom.canScale = canScale;
                        scaleUpDownCom.durationScaleDown = duration.y;
                        scaleUpDownCom.durationScaleUp = duration.x;
                        scaleUpDownCom.startScaleValue = startScale;
                        scaleUpDownCom.currentTime = scaleUp ? duration.x : duration.y;
                        EntityManager.SetComponentData(ce, scaleUpDownCom);
                    }
                }
            }
        }
        /// <summary>
        /// Blittable settings for one trap type. posYRemap maps the rise stream onto y, x at the
        /// start and y at the end, and angle is the spin multiplier range with its upper bound
        /// excluded. additionalDuration.x is the VFX scale-up time, and .y is both the additional
        /// phase length and the scale-down time.
        /// </summary>
        public struct TrapDataAccess
        {
            public float cooldown;
            public float durationAct;
            public float2 posYRemap;
            public float radius;
            public float2 additionalDuration;
            public float defaultScale;
            public float height;
            public bool hasBlock;
            public int2 angle;
            public TrapActivationType activationType;
            public TrapShape shape;
            public GameSoundID soundID;
        }
        /// <summary>
        /// Work item from the job for HandleJobComplete: isHeightTrigger marks the height crossing,
        /// endProcess the sink end, and angle the spin angle of a DoubleWheelsTrap rise.
        /// </summary>
        [Serializable]
        public struct TrapInfo
        {
            public Entity entity;
            public TrapID id;
            public bool endProcess;
            public int entityInQueryIndex;
            public bool hasBlock;
            public bool isHeightTrigger;
            public float angle;
        }
    }

}
