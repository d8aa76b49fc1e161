/*
 * Samples a float array at a fractional index with linear interpolation.
 */
using UnityEngine;
using Unity.Mathematics;

namespace NORDEVEX
{
    public class VectorStream : ScriptableObject
    {
        public float[] stream;
        
        public float Sample(float t)
        {
            var length = stream.Length;
            // t is an index, not a 0..1 fraction, and is clamped to 0..length-1. t = 1.5 on [2, 4,
            // 8] gives lerp(4, 8, 0.5) = 6.
            var index = math.clamp(t, 0f, length - 1f);
            var index_low = math.max(0, (int)math.floor(index));
            var index_high = math.min(length - 1, index_low + 1);
            var k = index_low == index_high ? 0 : math.unlerp(index_low, index_high, index);
            
            var value = math.lerp(stream[index_low], stream[index_high], k);
            return value;
        }
    }
}
