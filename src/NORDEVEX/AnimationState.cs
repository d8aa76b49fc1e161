/*
 * Declares short-backed animation state ids and state-behaviour ids.
 */
namespace NORDEVEX
{
    /// <summary>
    /// Backed by short, so every value must stay within -32768..32767; the ids in the 1000 range
    /// fit.
    /// </summary>
    public enum AnimStateID : short
    {
        None = 0,
        Idle = 1,
        Walk = 2,
        Run = 3,
        Dead = 4,
        AttackMelee = 5,
        AttackProjectile = 6,
        Casting = 7,
        Spawn = 8,
        StartCharge = 9,
        AttackCharge = 10,
        BackToPosition = 11,
        Pull_Grab = 12,
        Pull_Bind = 13,
        Pull_End = 14,
        ComboAttackMelee = 15,
        TurnIntoOtherUnit = 16,
        EndCharge = 17,
        LeftSlash = 18,
        RightSlash = 19,
        StartAttackProjectile = 20,
        EndAttackProjectile = 21,

        Teleport_Start = 22,
        Teleport_End = 23,
        Teleport_Stalling = 24,

        DashLeft = 25,
        DashRight = 26,
        DashForward = 27,
        DashBackward = 28,

        /// <summary>
        /// A second run starts at 1000, apart from 0..28, so either run can grow without clashing.
        /// </summary>
        Unused1 = 1000,
        Unused2 = 1001,

        Exit = 1002,
        ExitToCharging = 1003,
        EliteMoveLeft = 1004,
        EliteMoveRight = 1005,
        Attack01 = 1006,
        AttackChargePrepare = 1007,
        AttackChargeStart = 1008,
        AttackChargeLoop = 1009,
        AttackChargeEnd = 1010,
        AttackRangedLeft = 1011,
        AttackRangedRight = 1012,
        /// <summary>
        /// Nil and none both alias None (0), so all three compare equal.
        /// </summary>
        Nil = None,
        none = None,
    }

    /// <summary>
    /// Lock and unlock pairs for movement and rotation; None (0) is the default.
    /// </summary>
    public enum AnimStateBehaviourID : short
    {
        None = 0,
        MovementLock = 1,
        MovementUnlock = 2,
        RotationLock = 3,
        RotationUnlock = 4
    }
}
