/*
 * Movement and ability state for an elite unit. It keeps configuration in one component: movement
 * type and behaviour, ability queue, cooldown, radius condition, spawn ids, animation states,
 * parameter and jitter. Run-time values sit alongside it: direction, source and target, distance
 * and duration, moving and activation flags, and timers. Because both kinds share one component,
 * run-time fields written back to the entity carry over between updates along with the settings.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct EliteMovementComponent : IComponentData
    {
        public UnitAbilityMovementType          movementType;
        public UnitAbilityMoveBehaviour         abilityBehaviour;
        public UnitActivationAbilityType        activateAbilityQueue;
        public float                            cooldown;
        public float                            movementRadiusCondition;

        public float3                           moveDirection;
        public float3                           moveTargetPosition;
        public float3                           moveSourcePosition;
        public float                            moveDistance;
        public float                            moveDuration;
        public float                            abilityCastingDuration;
        public bool                             isAbilityAfterMovement;

        /// <summary>
        /// Three AbilitySpawnID slots, named for the trail, the main ability and an additional
        /// spawn.
        /// </summary>
        public AbilitySpawnID                   trailSpawnEntityID;
        public AbilitySpawnID                   abilitySpawnEntityID;
        public AbilitySpawnID                   additionalSpawnEntityID;

        /// <summary>
        /// Three AnimStateID slots, named for the source, target and an additional state.
        /// </summary>
        public AnimStateID                      sourceAnimState;
        public AnimStateID                      targetAnimState;
        public AnimStateID                      additionalAnimState;

        public float4                           parameter; // x : distance for random/current movement, .zw : Min/Max distance can move
        public float2                           jitter; // initialOffset, rate
        public float                            frameParameter;

        public bool                             isMoving;
        public bool                             isHitboxWhenDash;
        /// <summary>
        /// timer and clampTimer are separate floats, so the clamp can be timed apart from the main
        /// movement.
        /// </summary>
        public float                            timer;

        public float                            clampTimer;

        public bool                             isTrailActivating;
        public bool                             isAbilityActivating;

        public float                            clampTravelDistance;
        /// <summary>
        /// Same type as activateAbilityQueue, so the previous queue value can be kept and compared
        /// with the current one.
        /// </summary>
        public UnitActivationAbilityType        lastAbilityQueue;
    }
}
