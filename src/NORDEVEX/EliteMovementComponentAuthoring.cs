/*
 * Turns an editor-authored GameObject into an ECS entity that carries one EliteMovementComponent.
 * Unity's GameObject conversion calls Convert, which starts from a zeroed struct, copies each
 * public field across one to one without validation, and adds the result to the entity. The
 * RegisterBinding attributes pair each authoring field with the component field path of the same
 * name, so the two sides must stay matched by name. Values such as timer, isMoving and
 * lastAbilityQueue are set here as starting values and are copied verbatim, the same as the
 * configuration fields.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// DisallowMultipleComponent stops a second copy of this script on the same GameObject, so
    /// conversion adds at most one EliteMovementComponent from this source.
    /// </summary>
    [DisallowMultipleComponent]
    public class EliteMovementComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        /// <summary>
        /// The string is the field name inside EliteMovementComponent. Renaming either the
        /// component field or this path without the other leaves the binding pointing at a name
        /// that no longer exists.
        /// </summary>
        [RegisterBinding(typeof(EliteMovementComponent), "movementType")]
        public UnitAbilityMovementType movementType;

        [RegisterBinding(typeof(EliteMovementComponent), "abilityBehaviour")]
        public UnitAbilityMoveBehaviour abilityBehaviour;

        [RegisterBinding(typeof(EliteMovementComponent), "activateAbilityQueue")]
        public UnitActivationAbilityType activateAbilityQueue;

        [RegisterBinding(typeof(EliteMovementComponent), "cooldown")]
        public float cooldown;

        [RegisterBinding(typeof(EliteMovementComponent), "movementRadiusCondition")]
        public float movementRadiusCondition;

        /// <summary>
        /// Vector fields are bound one element at a time rather than as a whole. A moveDirection of
        /// (1, 0, 0) maps to moveDirection.x = 1, moveDirection.y = 0 and moveDirection.z = 0 on
        /// the component, and the same pattern repeats for each vector field below, with one
        /// attribute per element.
        /// </summary>
        [RegisterBinding(typeof(EliteMovementComponent), "moveDirection.x", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "moveDirection.y", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "moveDirection.z", true)]
        public float3 moveDirection;

        [RegisterBinding(typeof(EliteMovementComponent), "moveTargetPosition.x", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "moveTargetPosition.y", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "moveTargetPosition.z", true)]
        public float3 moveTargetPosition;

        [RegisterBinding(typeof(EliteMovementComponent), "moveSourcePosition.x", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "moveSourcePosition.y", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "moveSourcePosition.z", true)]
        public float3 moveSourcePosition;

        [RegisterBinding(typeof(EliteMovementComponent), "moveDistance")]
        public float moveDistance;

        [RegisterBinding(typeof(EliteMovementComponent), "moveDuration")]
        public float moveDuration;

        [RegisterBinding(typeof(EliteMovementComponent), "abilityCastingDuration")]
        public float abilityCastingDuration;

        [RegisterBinding(typeof(EliteMovementComponent), "isAbilityAfterMovement")]
        public bool isAbilityAfterMovement;

        [RegisterBinding(typeof(EliteMovementComponent), "trailSpawnEntityID")]
        public AbilitySpawnID trailSpawnEntityID;

        [RegisterBinding(typeof(EliteMovementComponent), "abilitySpawnEntityID")]
        public AbilitySpawnID abilitySpawnEntityID;

        [RegisterBinding(typeof(EliteMovementComponent), "additionalSpawnEntityID")]
        public AbilitySpawnID additionalSpawnEntityID;

        [RegisterBinding(typeof(EliteMovementComponent), "sourceAnimState")]
        public AnimStateID sourceAnimState;

        [RegisterBinding(typeof(EliteMovementComponent), "targetAnimState")]
        public AnimStateID targetAnimState;

        [RegisterBinding(typeof(EliteMovementComponent), "additionalAnimState")]
        public AnimStateID additionalAnimState;

        /// <summary>
        /// A float4 takes four element bindings, x through w, and the float2 jitter below takes
        /// two.
        /// </summary>
        [RegisterBinding(typeof(EliteMovementComponent), "parameter.x", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "parameter.y", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "parameter.z", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "parameter.w", true)]
        public float4 parameter;

        [RegisterBinding(typeof(EliteMovementComponent), "jitter.x", true)]
        [RegisterBinding(typeof(EliteMovementComponent), "jitter.y", true)]
        public float2 jitter;

        [RegisterBinding(typeof(EliteMovementComponent), "frameParameter")]
        public float frameParameter;

        [RegisterBinding(typeof(EliteMovementComponent), "isMoving")]
        public bool isMoving;

        [RegisterBinding(typeof(EliteMovementComponent), "isHitboxWhenDash")]
        public bool isHitboxWhenDash;

        [RegisterBinding(typeof(EliteMovementComponent), "timer")]
        public float timer;

        [RegisterBinding(typeof(EliteMovementComponent), "clampTimer")]
        public float clampTimer;

        [RegisterBinding(typeof(EliteMovementComponent), "isTrailActivating")]
        public bool isTrailActivating;

        [RegisterBinding(typeof(EliteMovementComponent), "isAbilityActivating")]
        public bool isAbilityActivating;

        [RegisterBinding(typeof(EliteMovementComponent), "clampTravelDistance")]
        public float clampTravelDistance;

        [RegisterBinding(typeof(EliteMovementComponent), "lastAbilityQueue")]
        public UnitActivationAbilityType lastAbilityQueue;

        /// <summary>
        /// Runs during conversion for the given entity. Nothing is clamped or checked, so a
        /// negative cooldown or a zero moveDuration reaches the component unchanged, and whatever
        /// reads the component must cope with such values.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            // Starting from default zeroes the struct, so any component field not assigned below
            // stays 0, false or the enum's zero value. A field added to EliteMovementComponent
            // needs an authoring field, its binding and an assignment here.
            var data = default(EliteMovementComponent);
            data.movementType = this.movementType;
            data.abilityBehaviour = this.abilityBehaviour;
            data.activateAbilityQueue = this.activateAbilityQueue;
            data.cooldown = this.cooldown;
            data.movementRadiusCondition = this.movementRadiusCondition;
            data.moveDirection = this.moveDirection;
            data.moveTargetPosition = this.moveTargetPosition;
            data.moveSourcePosition = this.moveSourcePosition;
            data.moveDistance = this.moveDistance;
            data.moveDuration = this.moveDuration;
            data.abilityCastingDuration = this.abilityCastingDuration;
            data.isAbilityAfterMovement = this.isAbilityAfterMovement;
            data.trailSpawnEntityID = this.trailSpawnEntityID;
            data.abilitySpawnEntityID = this.abilitySpawnEntityID;
            data.additionalSpawnEntityID = this.additionalSpawnEntityID;
            data.sourceAnimState = this.sourceAnimState;
            data.targetAnimState = this.targetAnimState;
            data.additionalAnimState = this.additionalAnimState;
            data.parameter = this.parameter;
            data.jitter = this.jitter;
            data.frameParameter = this.frameParameter;
            data.isMoving = this.isMoving;
            data.isHitboxWhenDash = this.isHitboxWhenDash;
            data.timer = this.timer;
            data.clampTimer = this.clampTimer;
            data.isTrailActivating = this.isTrailActivating;
            data.isAbilityActivating = this.isAbilityActivating;
            data.clampTravelDistance = this.clampTravelDistance;
            data.lastAbilityQueue = this.lastAbilityQueue;

            // The filled struct goes onto the entity only at this point, so every assignment above
            // must come before this call.
            dstManager.AddComponentData(entity, data);
        }
    }
}
