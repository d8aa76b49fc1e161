/*
 * Flies scripted shots along an animation-driven arc from their starting point to a destination,
 * with the per-entity work spread over a parallel job. OnCreate builds position and rotation
 * animation streams from a resource manifest into two maps keyed by animation type, which the job
 * only reads. On a shot's first frame the job works out the flight time and queues a SpawnLootRay
 * command. HandleJobComplete, passed to TaskMasterSystem with the job handle, drains that queue on
 * the main thread, sets the shot's lifetime to the flight time and has the breakable-prop manager
 * spawn the loot ray. Updates are skipped until Resolve has run.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public partial class ScriptedShotSystem : SystemBase, IDynamicResolveSystem
    {
        enum ScriptedShotCommandID
        {
            SpawnLootRay
        }

        /// <summary>
        /// Carries work the job cannot do itself, such as setting components through EntityManager,
        /// over to HandleJobComplete; for SpawnLootRay, arguments.x holds the flight duration.
        /// </summary>
        struct ScriptedShotCommand
        {
            public ScriptedShotCommandID commandID;
            public float3 position;
            public BreakableEntityType entityType;
            public Entity shotEntity;
            public float4 arguments;
        }

        private TaskMasterSystem _taskMasterSystem;
        private bool _resolved = false;
        private IBreakablePropManager _breakablePropManager;

        /// <summary>
        /// Position streams keyed by the int value of the animation type; their samples give
        /// forward, vertical and sideways progress.
        /// </summary>
        private NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> _scriptedAnimations;
        /// <summary>
        /// Rotation streams under the same keys; their samples are Euler angles in degrees.
        /// </summary>
        private NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> _scriptedRotations;

        /// <summary>
        /// Filled from the job through a parallel writer and emptied in HandleJobComplete.
        /// </summary>
        private NativeQueue<ScriptedShotCommand> _scriptedShotCommands;

        public void UnResolve()
        {
            _resolved = false;
        }

        public void Resolve()
        {
            _resolved = true;
            _breakablePropManager = CoreLifetimeScope.SharedContainer.Resolve<IBreakablePropManager>();
        }

        protected override void OnCreate()
        {
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();

            // Loaded once from Resources; both maps are built from its stream descriptions.
            var manifest =
                Resources.Load<ExtendedAnimationStreamManifest>("Manifests/BombScatterMovementStreamManifest");

            _scriptedAnimations = new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>>(
                manifest.v3streamDescriptions.Count, Allocator.Persistent);

            _scriptedRotations = new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>>(
                manifest.v3RotationStreamDescriptions.Count, Allocator.Persistent);

            _scriptedShotCommands = new NativeQueue<ScriptedShotCommand>(Allocator.Persistent);

            foreach (var streamDescription3 in manifest.v3streamDescriptions)
            {
                // Assigning by key means a later description with the same animation type replaces
                // the earlier one.
                _scriptedAnimations[(int)streamDescription3.animationType] =
                    AnimationStreamBuilder.Build(streamDescription3);
            }

            foreach (var streamDescription3 in manifest.v3Rotation3DStreamDescriptions)
            {
                _scriptedRotations[(int)streamDescription3.animationType] =
                    AnimationStreamBuilder.Build(streamDescription3);
            }
        }

        protected override void OnDestroy()
        {
            // All three containers are persistent and freed here.
            _scriptedAnimations.Dispose();
            _scriptedRotations.Dispose();
            _scriptedShotCommands.Dispose();
        }

        private void HandleJobComplete()
        {
            // Runs on the main thread, where EntityManager may be used; commands are handled in
            // the order they are dequeued.
            while (_scriptedShotCommands.TryDequeue(out var command))
            {
                switch (command.commandID)
                {
                    case ScriptedShotCommandID.SpawnLootRay:
                    {
                        var lifetimeComponent = EntityManager.GetComponentData<LifeTimeComponent>(command.shotEntity);

                        // Both lifetime values are set to the flight duration, so the shot lives
                        // as long as its flight.
                        lifetimeComponent.totalLifetime = command.arguments.x;
                        lifetimeComponent.lifetime = command.arguments.x;
                        EntityManager.SetComponentData(command.shotEntity, lifetimeComponent);

                        // The loot ray is spawned at the destination with the type chosen in the
                        // job.
                        _breakablePropManager.SpawnLootRay(command.shotEntity, command.position, command.entityType);

                        break;
                    }
                }
            }

            _scriptedShotCommands.Clear();
        }

        protected override void OnUpdate()
        {
            // The completion callback calls the breakable-prop manager, so no shot is processed
            // and no command is queued until Resolve has run.
            if (!_resolved)
            {
                return;
            }

            var deltaTime = Time.DeltaTime;

            // Copied into locals so the lambda captures the containers rather than the system;
            // both maps are marked read-only for the parallel job.
            var capturedScriptedAnimations = _scriptedAnimations;
            var capturedScriptedRotations = _scriptedRotations;
            var commandQueue = _scriptedShotCommands.AsParallelWriter();

            Entities.WithAll<ScriptedShotComponent, Translation, Rotation>()
                .WithReadOnly(capturedScriptedAnimations)
                .WithReadOnly(capturedScriptedRotations)
                .ForEach((
                Entity entity, ref ScriptedShotComponent scriptedShot, ref Translation translation,
                ref Rotation rotation) =>
            {
                if (scriptedShot.Ended)
                {
                    return;
                }

                // A shot's first frame only sets up its flight and does not move it.
                if (!scriptedShot.Started)
                {
                    var distance = math.distance(translation.Value.xz, scriptedShot.destination.xz);
                    scriptedShot.startingPosition = translation.Value;
                    scriptedShot.passedDuration += deltaTime;
                    // Flight time is the horizontal distance divided by the horizontal part of the
                    // launch speed. Distance 10 and force 5 give 2 s at angle 0, and 4 s at about
                    // 1.047 radians, where the cosine is 0.5.
                    scriptedShot.duration = distance / (scriptedShot.force * math.cos(scriptedShot.angle));
                    scriptedShot.state = ScriptedShotState.Started;

                    // Queued here because the component change and the manager call happen in
                    // HandleJobComplete.
                    commandQueue.Enqueue(new ScriptedShotCommand()
                    {
                        commandID = ScriptedShotCommandID.SpawnLootRay,
                        entityType = BreakableEntityType.WaterBall,
                        position = scriptedShot.destination,
                        shotEntity = entity,
                        arguments = new float4(scriptedShot.duration, 0, 0, 0)
                    });

                    return;
                }

                var distanceXZ = math.distance(scriptedShot.startingPosition.xz, scriptedShot.destination.xz);
                scriptedShot.passedDuration += deltaTime;
                // Progress through the flight: 0 at launch, reaching 1 when the flight time is
                // used up.
                var t = (scriptedShot.passedDuration / scriptedShot.duration);

                // Peak height factor. With gravity 9.81 it reduces to a quarter of the horizontal
                // distance times tan(angle), so distance 8 at 45 degrees gives 2.
                var y = (distanceXZ / ((4 * scriptedShot.gravity) / 9.81f)) * math.tan(scriptedShot.angle);
                // Both curves are looked up by the shot's animation type, so that key needs an
                // entry in both maps.
                ref var animData = ref capturedScriptedAnimations[scriptedShot.animationType].Value;
                ref var rotationAnimData = ref capturedScriptedRotations[scriptedShot.animationType].Value;

                // Sampled at t scaled by the stream's speed.
                var move = animData.Sample(t * animData.speed);
                var destDiff = scriptedShot.destination - scriptedShot.startingPosition;

                // The sample is placed in a frame facing the destination horizontally. move.x
                // scales the full horizontal distance forward, move.z gives a sideways offset
                // damped by 0.2, and move.y scales the peak height.
                var objectMove = (math.mul(quaternion.LookRotation(math.normalize(new float3(destDiff.x, 0, destDiff.z)),
                                    math.up()),
                                math.forward() * math.length(destDiff.xz) * move.x + math.right() * move.z * 0.2f)) +
                                 math.up() * move.y * y;

                translation.Value = scriptedShot.startingPosition + objectMove;
                // The rotation curve is sampled at the same point as the movement, converted from
                // degrees to radians and multiplied by rotationSpeed.
                rotation.Value =
                    quaternion.EulerXYZ(
                        math.radians(rotationAnimData.Sample(t * animData.speed)) * scriptedShot.rotationSpeed);

                // After this the shot is ended and skipped on later frames; its last position
                // comes from the final sample.
                if (scriptedShot.passedDuration >= scriptedShot.duration)
                {
                    scriptedShot.state = ScriptedShotState.Ended;
                }
            }).ScheduleParallel();

            // HandleJobComplete drains the queue this job fills, so it relies on running after
            // Dependency has completed.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }
    }
}
