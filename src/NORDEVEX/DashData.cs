using System;

namespace NORDEVEX
{
    /// <summary>
    /// Dash settings of FinalBoss_SwordWeapon_SkillConfig. Nothing in the
    /// game reads its fields yet, so it declares none.
    /// </summary>
    [Serializable]
    public struct DashData
    {
    }
}
