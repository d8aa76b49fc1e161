using System;

namespace NORDEVEX
{
    /// <summary>
    /// A per-kill bonus for one tier: value gained every killCount kills.
    /// </summary>
    [Serializable]
    public class TieredPerKillCountValue
    {
        public ItemRarity tier;
        public float value;
        public int killCount = 1;
    }
}
