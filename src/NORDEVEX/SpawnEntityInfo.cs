/*
 * Plain value structs describing spawn requests: an ability item with its entity, indicator entity
 * and spawn settings, and a prop with its ID, placement, breakable and projectile options, damage
 * and parameters.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct SpawnAbilityItemInfo
    {
        public Entity entity;
        public Entity indicatorEntity;
        public AbilitySpawnInfo spawnInfo;
    }

    public struct SpawnPropInfo
    {
        public bool isBreakableEntity;
        public BreakableEntityType breakableEntityType;
        public EntityPropID propID;
        public float3 position;
        public quaternion rotation;
        public bool isEnemyProjectileEntity;
        public float damage;
        public float4 parameters;
    }
}
