using System;

namespace NORDEVEX
{
    /// <summary>
    /// Per-skill attack chances of FinalBoss_SwordWeapon_SkillConfig. Nothing in the
    /// game reads its fields yet, so it declares none.
    /// </summary>
    [Serializable]
    public struct ChanceAttackSkill
    {
    }
}
