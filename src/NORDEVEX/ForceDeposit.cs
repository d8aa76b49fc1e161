/*
 * A force and direction for an entity, plus an isDeposit flag.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct ForceDeposit
    {
        public Entity entity;
        public bool isDeposit;
        public float force;
        public float3 direction;
    }
}
