using System;

namespace NORDEVEX
{
    /// <summary>
    /// One ranged attack pattern of BossLevel10Data. Nothing in the game reads its fields yet, so it declares none.
    /// </summary>
    [Serializable]
    public struct AttackRangedPattern
    {
    }
}
