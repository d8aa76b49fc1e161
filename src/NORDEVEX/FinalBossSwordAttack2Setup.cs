using System;

namespace NORDEVEX
{
    /// <summary>
    /// Per-weapon setup of the sword wave (attack 2) in FinalBossSwordWeaponAttackData. Nothing in the
    /// game reads its fields yet, so it declares none.
    /// </summary>
    [Serializable]
    public struct FinalBossSwordAttack2Setup
    {
    }
}
