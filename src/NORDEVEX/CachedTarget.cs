/*
 * Runtime snapshot of a target's position, entity and priority.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct CachedTarget
    {
        public float3 position;
        public Entity entity;
        public EntityPriority priority;
    }
}
