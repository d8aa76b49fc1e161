using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Burst-safe vector and random helpers shared by the systems and jobs. Randoms are seeded from
    /// the entity and a position, so two entities at the same place, or one entity at two places,
    /// roll differently, and the same inputs always roll the same.
    /// </summary>
    public static class VectorKit
    {
        /// <summary>
        /// Sight cone used when no angle is given: 60 degrees on each side of the forward.
        /// </summary>
        public const float DefaultSightAngle = math.PI / 3f;

        /// <summary>
        /// A non-zero seed from a position, rounded to centimetres so that jitter below that does
        /// not change it.
        /// </summary>
        public static uint GetUSeed(this float3 position)
        {
            var p = math.floor(position * 100f + 0.5f);
            var seed = Mix(Mix(Mix(0x9E3779B9u, (uint)(int)p.x), (uint)(int)p.y), (uint)(int)p.z);
            return seed == 0 ? 1u : seed;
        }

        private static uint Mix(uint hash, uint value)
        {
            hash ^= value + 0x9E3779B9u + (hash << 6) + (hash >> 2);
            hash ^= hash >> 16;
            hash *= 0x85EBCA6Bu;
            hash ^= hash >> 13;
            return hash;
        }

        public static Random GetRandom(Entity entity, float3 position)
        {
            return GetRandom(entity, 0, position);
        }

        public static Random GetRandom(Entity entity, int seed, float3 position)
        {
            var hash = Mix(Mix(Mix(GetUSeed(position), (uint)entity.Index), (uint)entity.Version), (uint)seed);
            return new Random(hash == 0 ? 1u : hash);
        }

        public static Random GetRandom(int seed, float3 position)
        {
            var hash = Mix(GetUSeed(position), (uint)seed);
            return new Random(hash == 0 ? 1u : hash);
        }

        /// <summary>
        /// True when position lies outside the cone of half-angle withinAngleRadian around forward,
        /// seen from origin, on the XZ plane. A position on the origin is in sight.
        /// </summary>
        public static bool IsOutOfSight(float3 origin, float3 forward, float3 position,
            float withinAngleRadian = DefaultSightAngle)
        {
            var toPosition = new float2(position.x - origin.x, position.z - origin.z);
            var facing = new float2(forward.x, forward.z);
            if (math.lengthsq(toPosition) < 1e-6f || math.lengthsq(facing) < 1e-6f) return false;
            var cos = math.dot(math.normalize(toPosition), math.normalize(facing));
            return cos < math.cos(withinAngleRadian);
        }

        /// <summary>
        /// The index-th of count directions spread evenly over an arc (radians) centred on
        /// direction, turning around the Y axis. One direction is the direction itself.
        /// </summary>
        public static float3 SpreadedDirectionInArc(float3 direction, float arc, int index, int count)
        {
            if (count <= 1) return direction;
            var angle = -arc * 0.5f + arc * index / (count - 1);
            return math.rotate(quaternion.RotateY(angle), direction);
        }
    }
}
