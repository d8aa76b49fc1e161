/*
 * Declares the trap contract. It has spawn calls per trap kind at a float3 position, often with a
 * quaternion, and a per-level trap count. Enemy and hero damage are read from TrapData looked up
 * by TrapID. It also adds and removes vector blocks and plays trap sounds.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    public interface ITrapManager
    {
        void SpawnSpikesCasting(TrapID trapID, float3 position, quaternion rot);

        int GetTrapCount(int level);

        void SpawnFallingTrap(TrapID trapID, float3 position);

        /// <summary>
        /// This is the only spawn call that takes a direction, duration, rotation speed and angle.
        /// </summary>
        void SpawnFireTrap(TrapID id,
            float3 position,
            float3 direction,
            float duration,
            float rotationSpeed,
            float angle
        );

        /// <summary>
        /// Removal takes the same position and index as AddVectorBlock but no TrapID.
        /// </summary>
        void RemoveVectorBlock(float3 position, int entityInQueryIndex);

        void AddVectorBlock(float3 position, int entityInQueryIndex, TrapID trapID);

        void SpawnBreakableTrap(TrapID trapID, float3 position, quaternion rot);

        TrapData GetTrapData(TrapID trapID);

        float GetTrapEnemyDamage(TrapData trapData);

        float GetDamageHero(TrapData trapData);

        /// <summary>
        /// This is the only spawn call without a TrapID.
        /// </summary>
        void SpawnGargoyleCasting(float3 position, quaternion rot);

        void ActionOnGroundHit(float3 position, TrapID id);

        /// <summary>
        /// Returns an int, yet StopSound below stops by TrapID rather than by that int.
        /// </summary>
        int ControllableSound(GameSoundID soundID, bool loop, TrapID trapID);
        void StopSound(TrapID trapID);

        void PlaySoundSFX(GameSoundID soundID);
    }
}
