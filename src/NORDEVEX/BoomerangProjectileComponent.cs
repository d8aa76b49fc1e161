/*
 * Boomerang state: direction and speed, a flag for the return leg, the forward-leg duration and
 * elapsed time.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct BoomerangProjectileComponent : IComponentData
    {
        public float3 direction;
        public float speed;
        public bool backwardPhrase;

        public float forwardDuration;
        public float time;
    }
}
