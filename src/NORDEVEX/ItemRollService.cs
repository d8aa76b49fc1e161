/*
 * Builds the shop's offers. RollFrom narrows the manifest to unlocked items of one kind, drops
 * unique items already held, then draws at random and picks a rarity for each draw. Roll and
 * RollAccessories differ only in the kind predicate they pass. Purchase counts are kept per item
 * data for the lifetime of this component and rise by one on each RegisterPurchase. The manifest
 * is loaded from Resources on first use when the serialized field is empty.
 */
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Rolls the shop's offers from the unlocked items of the manifest and counts what was bought
    /// (consumable prices rise with the count). A unique item is never offered while the bag, the
    /// temporary shelf or a locked shop slot already holds it, nor twice in one roll.
    /// </summary>
    public class ItemRollService : MonoBehaviour
    {
        [SerializeField] private InventoryItemManifest inventoryItemManifest;

        private readonly Dictionary<InventoryItemData, int> _purchaseCounts = new Dictionary<InventoryItemData, int>();

        private InventoryItemManifest Manifest
        {
            get
            {
                // Falls back to the Resources path only when nothing was assigned. The loaded
                // asset is cached in the same field, so the load happens at most once while it
                // succeeds.
                if (inventoryItemManifest == null)
                {
                    inventoryItemManifest = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
                }

                return inventoryItemManifest;
            }
        }

        /// <summary>
        /// count offers of weapons and other non-accessory items.
        /// </summary>
        public List<InstancedItem> Roll(List<InstancedItem> ownedItems, int count, int shopLevel,
            ItemRarityTable.LuckChance luckChance, List<InstancedItem> lockedItems)
        {
            return RollFrom(x => x is not InventoryAccessoryData, ownedItems, count, shopLevel, luckChance, lockedItems);
        }

        public List<InstancedItem> RollAccessories(List<InstancedItem> ownedItems, int count, int shopLevel,
            ItemRarityTable.LuckChance luckChance, List<InstancedItem> lockedItems)
        {
            return RollFrom(x => x is InventoryAccessoryData, ownedItems, count, shopLevel, luckChance, lockedItems);
        }

        public int GetPurchaseCount(InventoryItemData itemData)
        {
            // Null item data and an item never bought both give 0, so callers need no separate
            // check.
            return itemData != null && _purchaseCounts.TryGetValue(itemData, out var count) ? count : 0;
        }

        public void RegisterPurchase(InstancedItem item)
        {
            // Reading through GetPurchaseCount makes the first purchase of an item store 1.
            _purchaseCounts[item.ItemData] = GetPurchaseCount(item.ItemData) + 1;
        }

        private List<InstancedItem> RollFrom(System.Func<InventoryItemData, bool> kind, List<InstancedItem> ownedItems,
            int count, int shopLevel, ItemRarityTable.LuckChance luckChance, List<InstancedItem> lockedItems)
        {
            var result = new List<InstancedItem>();
            // A zero or negative count returns an empty list before any service is resolved.
            if (count <= 0) return result;

            var unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            var inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            // held merges the bag with the locked shop slots. The temporary shelf is asked
            // separately in the filter below.
            var held = new HashSet<InventoryItemData>(ownedItems.Select(x => x.ItemData));
            held.UnionWith(lockedItems.Select(x => x.ItemData));

            var pool = Manifest.AllItems().Where(x => x != null && kind(x)
                && unlockStatusProvider.IsItemUnlocked(x, out _)
                && !(x.isUnique && (held.Contains(x) || inventoryTemporary.ContainsItemData(x)))).ToList();

            var rand = URandom.CreateSeeded();
            var table = Manifest.itemRarityTable;
            // Non-unique items stay in the pool and can be offered more than once in a roll. The
            // loop stops early only when the pool empties. For example, a pool of two unique items
            // with count 4 returns two offers.
            while (result.Count < count && pool.Count > 0)
            {
                var itemData = pool[rand.Next(0, pool.Count)];
                if (itemData.isUnique)
                {
                    pool.Remove(itemData);
                }

                // Fixed-tier items skip the rarity table. Other items roll it from shopLevel and
                // luck, using the same seeded generator as the item draw.
                var rarity = itemData.tierSetting.fixedTierItem
                    ? itemData.tierSetting.fixedTier
                    : table.RollTier(shopLevel, luckChance, rand, false);
                // A rolled tier that the item doesn't allow is replaced by its minimum valid
                // rarity, not rerolled.
                if (!itemData.tierSetting.IsTierAllowed(rarity))
                {
                    rarity = itemData.tierSetting.MinimumValidRarity();
                }

                result.Add(new InstancedItem(itemData, rarity));
            }

            return result;
        }
    }
}
