using System;

namespace NORDEVEX
{
    /// <summary>
    /// Timing of one skill in TimeAttackSkill. Nothing in the game reads its fields yet, so it declares none.
    /// </summary>
    [Serializable]
    public struct ActionTimeData
    {
    }
}
