using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Speed, start, end and direction for movement that follows the hero.
    /// </summary>
    public struct MovementSpeedFollowHeroComponent : IComponentData
    {
        public float speed;
        public float3 start;
        public float3 end;
        public float3 direction;
    }
}
