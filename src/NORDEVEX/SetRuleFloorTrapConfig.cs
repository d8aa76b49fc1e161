using System;

namespace NORDEVEX
{
    /// <summary>
    /// Kept on a MapTypeChance and copied with it; nothing reads it yet.
    /// </summary>
    [Serializable]
    public class SetRuleFloorTrapConfig
    {
    }
}
