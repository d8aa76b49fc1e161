using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// The build's item filter (GameConfig): items listed here are left out of this build, so the
    /// armory does not offer them.
    /// </summary>
    [Serializable]
    public class ItemFilter
    {
        public List<ItemID> excludedItems = new List<ItemID>();

        public bool IsValid(InventoryItemData data) => !excludedItems.Contains(data.ItemID);
    }
}
