using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Level rectangle on the XZ plane: min and max corners as (x, z). Height is not bounded.
    /// </summary>
    public struct LevelLayoutBound
    {
        public float2 min;
        public float2 max;

        public bool Contains(float3 position)
        {
            return position.x >= min.x && position.x <= max.x && position.z >= min.y && position.z <= max.y;
        }

        /// <summary>
        /// Moves the position onto the nearest point of the rectangle, keeping its height.
        /// </summary>
        public float3 Clamp(float3 position)
        {
            return new float3(math.clamp(position.x, min.x, max.x), position.y, math.clamp(position.z, min.y, max.y));
        }
    }
}
