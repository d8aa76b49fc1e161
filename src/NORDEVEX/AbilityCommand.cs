/*
 * Value-type command record for ability effects: commandType selects one AbilityCommandID action,
 * and the other fields hold that action's arguments, such as two entities, an id and amount, a
 * pose, lock flags, a duration, a sound id with a loop flag and a float4.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct AbilityCommand
    {
        #region Enum

        /// <summary>
        /// Members are numbered by declaration order from 0, so SummonUnit is 0 and
        /// default(AbilityCommand) reads as SummonUnit; reordering changes every later value.
        /// </summary>
        public enum AbilityCommandID
        {
            SummonUnit,
            RestoreMaxHealth,
            PhaseGhostActivation,
            PhaseGhostDeactivation,
            SetSpeed,
            ResetSpeed,
            SetLootDrop,
            ClampHeroMovement,
            SetHitDistance,
            ResetHitDistance,
            SpawnMuzzle,
            SpawnPropOnHit,
            SyncAndTrackWithEntityHost,
            SyncWithEntityHost,
            SetRotationSpeed,
            ResetRotationSpeed,
            SpawnEliteDashTrail,
            PlayAbilitySFX,
            PlayAbilitySFXLooped,
            StopAbilitySFX,
            Boomerang,
            EnemyTargetTagChange,
            DisplayDisappear,
            EnemyDespawn,
            SpawnUnit,
            EnemyRevive,
            EnemyMoveSpeedChange,
            FsmForceVisualUpdate,
            RandomTransform,
            StopSFXSound,
            StartSFXSound,
            PlayOneShotSFX,
        }

        #endregion

        #region Properties

        public AbilityCommandID commandType;
        public Entity entity;
        public Entity additionalEntity;
        public int entityID;
        public int amount;
        public float3 position;
        public quaternion rotation;
        public bool isMovementLock;
        public bool isRotationLock;
        public bool hasIndicator;
        public float duration;
        public int soundfxID;
        public bool isLoop;
        public float4 value;

        #endregion
    }
}
