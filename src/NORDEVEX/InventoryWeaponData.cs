/*
 * Extends the item asset with weapon data: the prefab reference, the shield and component options,
 * and per-tier stats kept in the same tiered list types that InventoryItemData's static lookups
 * take. It also holds flat or tiered kill-based bonuses and two tooltip switches. IsKillCount
 * reports whether any kill bonus is in play.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NORDEVEX
{
    /// <summary>
    /// A weapon: its stats per tier, its per-kill growth and the prefab the hero wields.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Weapon")]
    public class InventoryWeaponData : InventoryItemData
    {
        [Header("Weapon")]
        public AssetReference playerPrefabRef;
        public bool isShieldItem;
        public bool hasComponent;
        public WeaponComponentData componentData;

        public List<TieredDamage> damage = new List<TieredDamage>();
        public List<TieredDamage> secondaryDamage = new List<TieredDamage>();
        public List<TieredDamage> thirdDamage = new List<TieredDamage>();
        public List<TieredValue> attackSpeed = new List<TieredValue>();
        public List<TieredValue> range = new List<TieredValue>();
        public List<TieredValue> knockback = new List<TieredValue>();
        public List<TieredValue> areaOfEffect = new List<TieredValue>();
        public List<TieredValue> critChance = new List<TieredValue>();
        public List<TieredValue> critModifier = new List<TieredValue>();
        public List<TieredValue> lifeSteal = new List<TieredValue>();
        public List<TieredValue> bounces = new List<TieredValue>();
        /// <summary>
        /// Uses the tiered block entries that GetTieredBlock searches, each with its own tier.
        /// </summary>
        public List<TieredBlockValue> blockValues = new List<TieredBlockValue>();
        /// <summary>
        /// Each entry pairs one stat key with its tiered values, as read by GetKeyedTieredValue.
        /// </summary>
        public List<KeyedTieredValue> secondaryStats = new List<KeyedTieredValue>();
        public List<CustomDesData> customDesDatas = new List<CustomDesData>();

        [Header("Per kill")]
        public float damageBonusPerKill;
        public float attackSpeedBonusPerKill;
        public bool useTieredDamageBonusPerKill;
        public List<TieredPerKillCountValue> tieredDamageBonusPerKill = new List<TieredPerKillCountValue>();
        public bool useTieredAttackSpeedBonusPerKill;
        public List<TieredPerKillCountValue> tieredAttackSpeedBonusPerKill = new List<TieredPerKillCountValue>();

        [Header("Tooltip")]
        public bool showBonusRuntimePowerup;
        public bool showDamageBonus;

        // Whether the weapon grows with its kills.
        public bool IsKillCount()
        {
            // A tiered flag counts even when its list is empty, and any non-zero flat bonus
            // counts, negative ones included.
            return useTieredDamageBonusPerKill || useTieredAttackSpeedBonusPerKill || damageBonusPerKill != 0 || attackSpeedBonusPerKill != 0;
        }
    }
}
