using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One item the player owns or is offered: its asset, its tier and what the bag and the kills
    /// have added to it. Compared by reference (a dictionary key across the game).
    /// Rarity = BaseRarity raised by TierModifier (up-tier resolvers), never above MaxTier.
    /// </summary>
    public class InstancedItem
    {
        private static int _nextInstanceID;

        public InventoryItemData ItemData { get; }
        public ItemRarity BaseRarity { get; private set; }
        public int TierModifier { get; set; }
        public int InstanceID { get; }
        public int AcquiredAtFloor { get; set; }

        // Filled by InventoryGrid.GetItemPowerUps / CharacterManager.RebuildStat.
        public List<ItemPowerUp> PowerUps { get; set; } = new List<ItemPowerUp>();
        public List<DynamicPowerUpResolverBase> DynamicPowerUps { get; set; } = new List<DynamicPowerUpResolverBase>();
        public List<ItemTag> DynamicTags { get; } = new List<ItemTag>();
        public List<TieredDamage> DynamicTieredDamage { get; } = new List<TieredDamage>();
        public IncreaseSetBonusData IncreaseSetBonusData { get; set; }
        public DynamicSecondaryDamageData DynamicSecondaryDamageData;
        public Dictionary<PowerUpStatID, float> runtimeBonusPowerup;

        // Kills and the bonuses weapons gain from them or from their behaviours.
        public int KillCount { get; set; }
        public float DamageBonus { get; set; }
        public float DamageBonusPerKill { get; set; }
        public int AttackSpeedBonus { get; set; }
        public float AttackSpeedBonusPerKill { get; set; }
        public float DamageRatioBonus { get; set; }
        public int DamageReduced { get; set; }

        // The sub-weapons of a composite weapon (InventoryWeaponData.hasComponent).
        public List<InstancedItem> Components { get; private set; }

        public InstancedItem(InventoryItemData itemData, ItemRarity rarity = default)
        {
            ItemData = itemData;
            BaseRarity = rarity;
            InstanceID = ++_nextInstanceID;
        }

        public ItemRarity Rarity => (ItemRarity)Mathf.Min((int)BaseRarity + TierModifier, (int)MaxTier());

        public bool IsMaxTier => Rarity >= MaxTier();
        public bool IsMinTier => Rarity <= default(ItemRarity);

        public static ItemRarity MaxTier()
        {
            var max = default(ItemRarity);
            foreach (ItemRarity rarity in Enum.GetValues(typeof(ItemRarity)))
            {
                if (rarity > max) max = rarity;
            }

            return max;
        }

        // A merge: one tier up, at most MaxTier.
        public void UpTier()
        {
            if (BaseRarity < MaxTier()) BaseRarity++;
        }

        // Base gold price of the item at its tier.
        public int Price => Mathf.RoundToInt(InventoryItemData.GetTieredValue(ItemData.prices, Rarity, 0f));

        public void AddDynamicTag(ItemTag itemTag)
        {
            if (itemTag != null && !DynamicTags.Contains(itemTag)) DynamicTags.Add(itemTag);
        }

        public void AddDynamicTieredDamage(TieredDamage tieredDamage)
        {
            if (tieredDamage != null) DynamicTieredDamage.Add(tieredDamage);
        }

        // The item's own tags, then those the bag added.
        public List<ItemTag> ListTag()
        {
            var list = new List<ItemTag>(ItemData.tags);
            foreach (var tag in DynamicTags)
            {
                if (!list.Contains(tag)) list.Add(tag);
            }

            return list;
        }

        public bool HasTag(ItemTag tag)
        {
            return ItemData.HasTag(tag) || DynamicTags.Contains(tag);
        }

        // The weapon's own secondary stat at this tier; false when it has none.
        public bool GetIntrinsicStat(ItemStatID itemStatID, out float value)
        {
            value = 0f;
            return ItemData is InventoryWeaponData weaponData &&
                   InventoryItemData.GetKeyedTieredValue(weaponData.secondaryStats, Rarity, itemStatID, out value);
        }

        // The largest of the weapon's strength, dexterity and magic scales at this tier (1 for other items).
        public float GetMaxDamageScale()
        {
            if (!(ItemData is InventoryWeaponData weaponData) || weaponData.damage == null || weaponData.damage.Count == 0) return 1f;
            var damage = InventoryItemData.GetTieredDamage(weaponData.damage, Rarity);
            return Mathf.Max(damage.strengthScale, Mathf.Max(damage.dexterityScale, damage.magicScale));
        }

        public void InitializeComponents()
        {
            Components = new List<InstancedItem>();
            if (ItemData is InventoryWeaponData weaponData && weaponData.hasComponent && weaponData.componentData != null)
            {
                foreach (var component in weaponData.componentData.components)
                {
                    Components.Add(new InstancedItem(component, Rarity));
                }
            }
        }

        public override string ToString()
        {
            return $"{(ItemData != null ? ItemData.ItemID.ToString() : "null")} {Rarity} #{InstanceID}";
        }
    }
}
