/*
 * Names a followed entity and a float3 offset from it.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct FollowerComponent : IComponentData
    {
        public Entity       entity;
        public float3       offset;
    }
}
