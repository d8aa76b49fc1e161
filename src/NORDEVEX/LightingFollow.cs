using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// A target position to follow and a disable flag.
    /// </summary>
    public struct LightingFollow : IComponentData
    {
        public float3           target;
        public bool             disable;
    }
}
