using System;

namespace NORDEVEX
{
    /// <summary>
    /// A shield's block value for one tier, optionally raised by scale times the stat scaleID.
    /// </summary>
    [Serializable]
    public class TieredBlockValue
    {
        public ItemRarity tier;
        public float value;
        public PowerUpStatID scaleID;
        public float scale;
    }
}
