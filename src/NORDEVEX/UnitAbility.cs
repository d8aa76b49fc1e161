/*
 * Enumerations that classify unit abilities: how they activate, under which condition, whether
 * they spawn an entity or perform an action, the movement type they use, and the phases of an
 * ability move.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Byte-backed, so a field of this type takes one byte in component data.
    /// </summary>
    public enum UnitAbilityActivationType : byte
    {
        Cooldown,
        OneTime,
        StateBased,
        AnimStateBased,
        None
    }

    /// <summary>
    /// Values are numbered explicitly, so FrameReady is 4 even though it comes after None, which is
    /// 3.
    /// </summary>
    public enum UnitAbilityActivationCondition : byte
    {
        WithinRadius = 0,
        UponDeath = 1,
        OutOfSight = 2,
        None = 3,
        FrameReady = 4,
    }


    public enum UnitAbilityType : byte
    {
        SpawnEntity,
        PerformAction,
        None
    }

    public enum UnitAbilityMovementType : byte
    {
        None,
        DashAndSpawnProjectile,
        AccelerateOverTime,
        MultiChargeAndErraticMove,
        RotateSpawnProjectile,
        RotateChargeForward,
    }

    public enum UnitAbilityMoveBehaviour
    {
        None,
        StartAbilityState,
        PerformAbilityState,
        EndAbilitySate,
        SpawnEntityState,
        DashForwardState,
        DashRandomState,
    }
}
