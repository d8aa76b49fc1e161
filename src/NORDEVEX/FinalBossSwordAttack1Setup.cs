using System;

namespace NORDEVEX
{
    /// <summary>
    /// Per-weapon setup of the sword thrust (attack 1) in FinalBossSwordWeaponAttackData. Nothing in the
    /// game reads its fields yet, so it declares none.
    /// </summary>
    [Serializable]
    public struct FinalBossSwordAttack1Setup
    {
    }
}
