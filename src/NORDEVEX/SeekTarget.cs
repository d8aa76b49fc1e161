/*
 * Movement settings and per-frame state for an entity that seeks a target. It covers speeds,
 * wandering and keep-distance behaviours, an optional other seek location, and the current
 * direction and distance to the hero.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct SeekTarget : IComponentData
    {
        public float speed;
        public float defaultSpeed;

        public float rotationSpeed; // Is rotation based on hero location,
        public float keepDistance;

        public WanderingBehavior wanderingBehavior;
        /// <summary>
        /// These distances and the radius are stored as bytes, which limits them to whole numbers
        /// from 0 to 255.
        /// </summary>
        public byte wanderingActivationDistance;
        public byte wanderingBreakDistance;
        public byte wanderingRadius;
        public KeepDistanceBehavior keepDistanceBehavior;
        public float wanderingTimer;

        public bool seekOtherTarget;
        public float directionOffsetAngle; // the rotation angle of this entity movement
        public float directionOffsetDampingDistance;
        public float3 seekLocation;
        public float seekOtherTargetTimeout;

        public float3 currentDirection;
        public float distToHero;
    }
}
