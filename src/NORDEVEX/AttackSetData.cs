using System;

namespace NORDEVEX
{
    /// <summary>
    /// Attack set of FinalBossData. Nothing in the
    /// game reads its fields yet, so it declares none.
    /// </summary>
    [Serializable]
    public struct AttackSetData
    {
    }
}
