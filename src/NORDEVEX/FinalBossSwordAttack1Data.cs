using System;

namespace NORDEVEX
{
    /// <summary>
    /// Sword thrust (attack 1) settings of FinalBoss_SwordWeapon_SkillConfig. Nothing in the
    /// game reads its fields yet, so it declares none.
    /// </summary>
    [Serializable]
    public struct FinalBossSwordAttack1Data
    {
    }
}
