using System;

namespace NORDEVEX
{
    /// <summary>
    /// A proc value for one item tier.
    /// </summary>
    [Serializable]
    public class TieredProcValue : ProcValue
    {
        public ItemRarity tier;
    }
}
