using System;

namespace NORDEVEX
{
    /// <summary>
    /// Chance (0..1) that a light of this importance stays on when a room is lit.
    /// </summary>
    [Serializable]
    public class LightImportanceInfo
    {
        public LightImportance lightImportance;
        public float chance = 1f;
    }
}
