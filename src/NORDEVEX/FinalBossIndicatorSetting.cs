using System;

namespace NORDEVEX
{
    /// <summary>
    /// Indicator settings of the sword final boss's charge attack (FinalBossSwordAttack4Data). Nothing in the
    /// game reads its fields yet, so it declares none.
    /// </summary>
    [Serializable]
    public struct FinalBossIndicatorSetting
    {
    }
}
