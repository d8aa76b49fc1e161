/*
 * Damage text data; damage is a uint, so it cannot hold fractions or negatives.
 */
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct DamageNumberData
    {
        public uint damage;
        public float3 location;
        public float2 direction;
        public bool crit;
        public bool superCrit;
    }
}
