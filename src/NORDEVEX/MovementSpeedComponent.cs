using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Speed-based move data: speed and direction, an end point and an auto-destroy flag.
    /// </summary>
    public struct MovementSpeedComponent : IComponentData
    {
        public float speed;
        public float3 direction;
        public float3 end;
        public bool autoDestroy;
    }
}
