using System;

namespace NORDEVEX
{
    /// <summary>
    /// A value for one item tier; lists of these are read with InventoryItemData.GetTieredValue.
    /// </summary>
    [Serializable]
    public class TieredValue
    {
        public ItemRarity tier;
        public float value;
    }
}
