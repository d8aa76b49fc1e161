using System;

namespace NORDEVEX
{
    /// <summary>
    /// Per-weapon state of the forward charge (attack 4) in FinalBossSwordWeaponAttackData. Nothing in the
    /// game reads its fields yet, so it declares none.
    /// </summary>
    [Serializable]
    public struct FinalBossAttack4ChargeData
    {
    }
}
