/*
 * Curved projectile state: speed, area, a parameter t, rotation, direction, side, start position
 * and a CurvedPattern choice.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Backed by short; Default is 0, and FireTornado, SwordE2 and FoxLaser follow as 1 to 3.
    /// </summary>
    public enum CurvedPattern : short
    {
        Default = 0,
        FireTornado,
        SwordE2,
        FoxLaser,
    }

    public struct CurvedProjectileComponent : IComponentData
    {
        public float            speed;
        public float            area;
        public float            t;
        public float            rotation;

        public float3           direction;
        public float            side;
        public CurvedPattern    curvedPattern;
        public float3           startPos;
    }
}
