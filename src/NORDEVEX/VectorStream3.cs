using UnityEngine;
using Unity.Mathematics;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/VectorStream3")]
    public class VectorStream3 : ScriptableObject
    {
        public float3[] stream;
        
        /// <summary>
        /// t is a 0..1 fraction of the whole curve and is not clamped. With 5 points, t = 0.5 maps
        /// to index 2. A t below 0 extrapolates along the first segment, past the first point,
        /// and a t above 1 reads the last.
        /// </summary>
        public float3 Sample(float t)
        {
            var length = stream.Length;
            var index = t * (length - 1);
            var index_low = math.min(length - 1, math.max(0, (int)math.floor(index)));
            var index_high = math.min(length - 1, index_low + 1);
            var k = index_low == index_high ? 0 : math.unlerp(index_low, index_high, index);
            
            var position = math.lerp(stream[index_low], stream[index_high], k);
            return position;
        }
    }
}
