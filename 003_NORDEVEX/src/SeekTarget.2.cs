using Unity.Entities;
using Unity.Mathematics;
using WanderingBehavior = NORDEVEX.ECS.Systems.SeekTargetSystem.WanderingBehavior;

namespace NORDEVEX
{
    /// <summary>
    /// Moves toward a target with optional keep-distance and wandering.
    /// </summary>
    [GenerateAuthoringComponent]
    public struct SeekTarget : IComponentData
    {
        public float                        speed;
        public float                        defaultSpeed;
        public float                        rotationSpeed; // Is rotation based on hero location,
        public float                        keepDistance;
        public WanderingBehavior            wanderingBehavior;
        /// <summary>
        /// Stored as bytes, so the three wandering distances range from 0 to 255.
        /// </summary>
        public byte                         wanderingActivationDistance;
        public byte                         wanderingBreakDistance;
        public byte                         wanderingRadius;
        public KeepDistanceBehavior      keepDistanceBehavior;

        public float                        wanderingTimer;

        public bool                         seekOtherTarget;
        public float                        directionOffsetAngle;               // the rotation angle of this entity movement
        public float                        directionOffsetDampingDistance;

        public float3                       seekLocation;

        /// <summary>
        /// Time before giving up on another target.
        /// </summary>
        public float                        seekOtherTargetTimeout;
        
        public float3                       currentDirection;
        /// <summary>
        /// Cached distance to the hero for other systems.
        /// </summary>
        public float                        distToHero;
    }
}
