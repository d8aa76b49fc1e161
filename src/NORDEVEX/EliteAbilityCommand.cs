/*
 * Command record for an elite ability. It reuses AbilityCommand's command id and adds entities,
 * amount, pose, movement and rotation locks, duration and sound id. It also carries an elite
 * command id, spawn info, target position, active count and generic float4 and bool parameters.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct EliteAbilityCommand
    {
        /// <summary>
        /// Explicit int values 0 and 1.
        /// </summary>
        public enum EliteAbilityCommandID : int
        {
            SpawnProjectileInArc = 0,
            SpawnAnchorEntityProjectile = 1,
        }

        /// <summary>
        /// Typed with AbilityCommand's enum and separate from EliteCommandID, so one command
        /// carries two ids.
        /// </summary>
        public AbilityCommand.AbilityCommandID commandType;
        public Entity entity;
        public Entity additionalEntity;
        public int entityID;
        public int amount;
        public float3 position;
        public quaternion rotation;
        public float3 direction;
        public bool isMovementLock;
        public bool isRotationLock;
        public float duration;
        public int soundfxID;

        public EliteAbilityCommandID EliteCommandID;
        public Entity abilityEntity;
        public SpawnAbilityItemInfo abilitySpawnInfo;
        public float3 targetPostion;
        public int abilityActiveCount;
        public float4 value;
        public bool boolParameter;
    }
}
