using System;

namespace NORDEVEX
{
    /// <summary>
    /// Per-weapon timing of the gyrating swords (attack 3) in FinalBossSwordWeaponAttackData. Nothing in the
    /// game reads its fields yet, so it declares none.
    /// </summary>
    [Serializable]
    public struct FinalBossSwordAttack3TimingProfile
    {
    }
}
