using System;

namespace NORDEVEX
{
    /// <summary>
    /// Sword wave (attack 2) settings of FinalBoss_SwordWeapon_SkillConfig. Nothing in the
    /// game reads its fields yet, so it declares none.
    /// </summary>
    [Serializable]
    public struct FinalBossSwordAttack2Data
    {
    }
}
