/*
 * Eases a gravity factor and linear damping between start and end values. Each has its own ease,
 * timer and duration. A master enable flag, a start height, a previous position and a rotation
 * flag sit in front.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct GravityAndDampingModifierComponent : IComponentData
    {
        public bool             enableModify;

        public float3           previousPos;
        public float            yPosStartModifyPhysics;
        public bool             disableModifyRotation;

        /// <summary>
        /// Gravity and damping each carry their own enable flag, ease, start, end, timer and
        /// duration, so either can run without the other.
        /// </summary>
        public bool             enableModifyGravity;
        public InterporlationEases gravityEase;
        public float            gravityFactorStart;
        public float            gravityFactorEnd;
        public float            timerGravityModify;
        public float            durationGravityModify;

        public bool             enableModifyLinearDamping;
        public InterporlationEases dampingLinearEase;
        public float            dampingLinearStart;
        public float            dampingLinearEnd;
        public float            timerDampingLinearModify;
        public float            durationDampingLinearModify;
    }
}
