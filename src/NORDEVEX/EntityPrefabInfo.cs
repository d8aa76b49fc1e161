/*
 * Runtime pairing of an entity prefab with its float3 scale.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct EntityPrefabInfo
    {
        public Entity entity;
        public float3 scale;
    }
}
