/*
 * Declares shared data for unit abilities: a serializable pairing of an ability with an activation
 * chance, plus enums naming the phases of a charge and the charge patterns a unit can use.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [System.Serializable]
    public struct abilityDynamicCollectionItem
    {
        /// <summary>
        /// The Range attribute only bounds the inspector slider to 0 to 1; values set from code are
        /// not clamped.
        /// </summary>
        [Range(0, 1f)]
        public float activeChance;
        public AbilityComponent ability;
    }

    public enum UnitChargeBehaviour
    {
        None,
        StartCharge,
        ChargeForward,
        BackToPosition,
        SpawnProjectileBetweenInterval,
        EndCharge,
    }

    public enum UnitChargePattern : short
    {
        Default,
        SurrounderMover,
        SpringAttack,
        PullAttack,
        StationaryAndRotate,
        JumpAttack,
        FinalBoss,
        SuicideForwardCharge,
        GroundSlampJump,
    }
}
