/*
 * Describes an attack indicator: its shape, radius and size, an optional tracked entity, fade-in
 * and fade-out lengths, target-frame and lock timing, running timers and a clean flag.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct AttackIndicatorComponent : IComponentData
    {
        /// <summary>
        /// Values are implicit and run from Circle 0 to Overlap 4.
        /// </summary>
        public enum IndicatorType
        {
            Circle, Line, Path, Flash,
            Overlap
        }
        
        public float        radius;
        public float2       size;

        public bool         useTrackingEntity;
        public Entity       trackingEntity;

        public float        fadeInDuration;
        public float        fadeOutDuration;

        public bool         useTargetFrame;
        public float        targetFrame;
        public float        targetTrackDuration;
        public float        targetLockDuration;

        public float        timer;
        public float        fadeTimer;

        public bool         clean;
        public IndicatorType indicatorType;
    }
}
