using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Every item of the game, the share of its price a sale returns and the shop's rarity table.
    /// Loaded from "Manifests/InventoryItemManifest".
    /// </summary>
    [CreateAssetMenu(menuName = "Database/InventoryItemManifest")]
    public class InventoryItemManifest : ScriptableObject
    {
        public List<InventoryItemData> items = new List<InventoryItemData>();
        public float sellPriceRatio = 0.5f;
        public ItemRarityTable itemRarityTable;

        public IEnumerable<InventoryItemData> AllItems()
        {
            return items;
        }

        // Null when no item has the id.
        public InventoryItemData GetItem(ItemID itemID)
        {
            return items.Find(x => x != null && x.ItemID == itemID);
        }
    }
}
