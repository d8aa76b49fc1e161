using System;

namespace NORDEVEX
{
    /// <summary>
    /// Gyrating swords (attack 3) settings of FinalBoss_SwordWeapon_SkillConfig. Nothing in the
    /// game reads its fields yet, so it declares none.
    /// </summary>
    [Serializable]
    public struct FinalBossSwordAttack3Data
    {
    }
}
