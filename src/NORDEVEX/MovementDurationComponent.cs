using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Timed move data: start and end points, duration, current time and a time-speed factor.
    /// </summary>
    public struct MovementDurationComponent : IComponentData
    {
        public float current;
        public float duration;
        public float timeSpeed;
        public float3 start;
        public float3 end;
    }
}
