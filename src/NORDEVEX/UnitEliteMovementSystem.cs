/*
 * Runs elite units' dash in two halves that share one EliteMovementComponent. The static handler
 * advances a state machine and plans each dash. OnUpdate moves every entity whose isMoving flag is
 * set. StartAbilityState writes the source, the target and clampTimer, then raises isMoving;
 * OnUpdate interpolates between source and target and drops isMoving when the time runs out;
 * PerformAbilityState waits for that drop. Each handler call takes at most one step and returns,
 * so one cycle spans at least four calls.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace NORDEVEX
{
    /// <summary>
    /// Elite units' dash movement. ProcessEnemyAbilityJob hands elites to
    /// EliteAbilityActivationConditionHandler, which steps them through start, dash, optional
    /// ability and end; this system moves the dashing ones along their dash line. While
    /// unitMove.eliteMoveSystem is set the elite handler owns the unit; it hands the unit back to
    /// the ability job by setting abilityBehaviour to SpawnEntityState.
    /// </summary>
    [UpdateAfter(typeof(SeekTargetSystem))]
    public partial class UnitEliteMovementSystem : SystemBase
    {
        /// <summary>
        /// Rounds toward negative infinity, unlike a plain int cast: -1.5 gives -2, where (int)-1.5
        /// gives -1.
        /// </summary>
        public static int FloorToInt(float value)
        {
            return (int)math.floor(value);
        }

        protected override void OnUpdate()
        {
            // Read once on the main thread and captured by value, because the parallel job cannot
            // call UnityEngine.Time; every entity advances by the same step.
            var deltaTime = UnityEngine.Time.deltaTime;
            Entities.ForEach((ref EliteMovementComponent eliteMove, ref Translation translation, ref Rotation rotation) =>
            {
                if (!eliteMove.isMoving) return;
                eliteMove.clampTimer += deltaTime;
                // Fraction of the dash done, clamped to 0..1: duration 0.5 with clampTimer 0.2
                // gives 0.4, and clampTimer 0.6 gives 1. A zero or negative duration jumps
                // straight to 1, so the dash ends in one frame without dividing by zero.
                var t = eliteMove.moveDuration > 0f ? math.saturate(eliteMove.clampTimer / eliteMove.moveDuration) : 1f;
                translation.Value = math.lerp(eliteMove.moveSourcePosition, eliteMove.moveTargetPosition, t);
                eliteMove.clampTravelDistance = math.distance(eliteMove.moveSourcePosition, translation.Value);
                // At t = 1 the unit sits exactly on moveTargetPosition; clearing isMoving is what
                // lets PerformAbilityState move on.
                if (t >= 1f) eliteMove.isMoving = false;
            }).ScheduleParallel();
        }

        public static void EliteAbilityActivationConditionHandler(Entity entity, int sortKey,
            EntityCommandBuffer.ParallelWriter ecb, ref EliteMovementComponent eliteMove, ref AbilityComponent ability,
            ref AnimatorComponent animator, ref AnimationDataComponent animationData, ref DisplayFrame displayFrame,
            ref SeekTarget seekTarget, ref UnitMoveComponent unitMove, UnitStatComponent unitStat,
            ref Translation translation, ref Rotation rotation, float deltaTime, float3 heroPos, float3 heroForward,
            NativeQueue<AbilityCommand>.ParallelWriter commandQueue,
            ref NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap)
        {
            var position = translation.Value;
            switch (eliteMove.abilityBehaviour)
            {
                case UnitAbilityMoveBehaviour.None:
                case UnitAbilityMoveBehaviour.SpawnEntityState:
                    eliteMove.timer -= deltaTime;
                    if (eliteMove.timer > 0f) return;
                    // Both gates must pass. The cooldown timer counts down on every call, and then
                    // the hero must be within movementRadiusCondition on the ground plane, with
                    // height ignored; otherwise the unit checks again on the next call.
                    if (math.distance(position.xz, heroPos.xz) > eliteMove.movementRadiusCondition) return;
                    eliteMove.abilityBehaviour = UnitAbilityMoveBehaviour.StartAbilityState;
                    unitMove.eliteMoveSystem = true;
                    unitMove.isStationary = true;
                    animator.triggerState = eliteMove.sourceAnimState;
                    animator.isTriggering = true;
                    eliteMove.clampTimer = 0f;
                    return;

                case UnitAbilityMoveBehaviour.StartAbilityState:
                {
                    // The dash goes toward the hero, or sideways at random, by parameter.x clamped
                    // into the min/max move distance (parameter.zw).
                    var random = VectorKit.GetRandom(entity, sortKey, position);
                    // Flattened to the ground plane; if the hero stands on the unit, the zero
                    // vector falls back to world forward.
                    var toHero = math.normalizesafe(new float3(heroPos.x - position.x, 0f, heroPos.z - position.z), math.forward());
                    // Only a Dash can sidestep: half the time it goes toward the hero, otherwise
                    // left or right of that line at 25% each. Crossing a flat unit vector with up
                    // keeps it flat and of unit length, so distance below is in world units.
                    var direction = eliteMove.activateAbilityQueue == UnitActivationAbilityType.Dash && random.NextFloat() < 0.5f
                        ? math.cross(toHero, math.up()) * (random.NextFloat() < 0.5f ? 1f : -1f)
                        : toHero;
                    // Example: z = 2, w = 6, x = 8 gives 6; when w is not above z, the range is
                    // ignored and moveDistance is used.
                    var distance = eliteMove.parameter.w > eliteMove.parameter.z
                        ? math.clamp(eliteMove.parameter.x, eliteMove.parameter.z, eliteMove.parameter.w)
                        : eliteMove.moveDistance;
                    eliteMove.moveDirection = direction;
                    eliteMove.moveSourcePosition = position;
                    eliteMove.moveTargetPosition = position + direction * distance;
                    eliteMove.clampTimer = 0f;
                    eliteMove.isMoving = true;
                    eliteMove.lastAbilityQueue = eliteMove.activateAbilityQueue;
                    rotation.Value = quaternion.LookRotationSafe(direction, math.up());
                    animator.triggerState = eliteMove.targetAnimState;
                    animator.isTriggering = true;
                    if (eliteMove.trailSpawnEntityID != AbilitySpawnID.Entity_nil)
                    {
                        commandQueue.Enqueue(new AbilityCommand
                        {
                            commandType = AbilityCommand.AbilityCommandID.SpawnEliteDashTrail,
                            entity = entity,
                            entityID = (int)eliteMove.trailSpawnEntityID,
                            position = position,
                            rotation = rotation.Value,
                            duration = eliteMove.moveDuration
                        });
                    }
                    eliteMove.abilityBehaviour = UnitAbilityMoveBehaviour.PerformAbilityState;
                    return;
                }

                case UnitAbilityMoveBehaviour.PerformAbilityState:
                    // Waits on the flag that OnUpdate clears, so the end state runs only after the
                    // unit has reached its target.
                    if (eliteMove.isMoving) return;
                    eliteMove.abilityBehaviour = UnitAbilityMoveBehaviour.EndAbilitySate;
                    return;

                default:
                    // End: release the unit; an ability after the movement is handed to the
                    // ability job through SpawnEntityState.
                    unitMove.eliteMoveSystem = false;
                    unitMove.isStationary = false;
                    // Restarting the cooldown here keeps the start state from firing again until
                    // it has run out.
                    eliteMove.timer = eliteMove.cooldown;
                    eliteMove.abilityBehaviour = eliteMove.isAbilityAfterMovement
                        ? UnitAbilityMoveBehaviour.SpawnEntityState
                        : UnitAbilityMoveBehaviour.None;
                    return;
            }
        }
    }
}
