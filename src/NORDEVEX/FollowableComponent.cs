/*
 * Stores a position and rotation for an entity to be followed.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct FollowableComponent : IComponentData
    {
        public float3       position;
        public quaternion   rotation;
    }
}
