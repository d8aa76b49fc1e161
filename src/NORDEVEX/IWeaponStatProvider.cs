/*
 * Declares weapon stat lookups. Most getters take InventoryWeaponData, ItemRarity and an
 * InstancedItem. Target-finding delay and knockback take only data and rarity, and pierce damage
 * reduction takes only the InstancedItem. It also carries item action and play-status hooks,
 * power-up collection through out lists, spline data, mounting slots, damage scaling and the
 * character stat.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <remarks>
    /// This service provides stats for weapons that cannot be found elsewhere. 
    /// </remarks>
    public interface IWeaponStatProvider
    {
        bool IsCombatReady { get; }
        /// <summary>
        /// Maps one damage float to another with no weapon, rarity or item input.
        /// </summary>
        float GetAppliedDamage(float damage);
        float GetWeaponDamage(InventoryWeaponData weaponData, ItemRarity rarity,
            InstancedItem instancedItem);

        float GetShieldBlockValue(InventoryWeaponData weaponData, ItemRarity rarity,
            InstancedItem instancedItem);

        float GetWeaponAttackSpeed(InventoryWeaponData weaponData, ItemRarity rarity,
            InstancedItem instancedItem);
        float GetWeaponAttackSecondarySpeed(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);
        float GetWeaponSecondDamage(InventoryWeaponData weaponData, ItemRarity rarity,
            InstancedItem instancedItem);

        float GetWeaponThirdDamage(InventoryWeaponData weaponData, ItemRarity rarity,
            InstancedItem instancedItem);

        /// <summary>
        /// With no InstancedItem, per-instance data cannot reach this value through the arguments.
        /// </summary>
        float GetWeaponTargetFindingDelay(InventoryWeaponData weaponData, ItemRarity rarity);

        float GetWeaponRange(InventoryWeaponData weaponData, ItemRarity rarity,
            InstancedItem instancedItem);

        /// <summary>
        /// Like the target-finding delay, knockback depends only on data and rarity.
        /// </summary>
        float GetWeaponKnockback(InventoryWeaponData weaponData, ItemRarity rarity);

        float GetWeaponCritChance(InventoryWeaponData weaponData, ItemRarity rarity,
            InstancedItem instancedItem);

        float GetWeaponAreaOfEffect(InventoryWeaponData weaponData, ItemRarity rarity,
            InstancedItem instancedItem);

        float GetWeaponLifeStealChance(InventoryWeaponData weaponData, ItemRarity rarity,
            InstancedItem instancedItem);

        float GetWeaponSuperCritChance(InventoryWeaponData weaponData, ItemRarity rarity,
            InstancedItem instancedItem);
        
        float GetWeaponSuperCritModifier(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);

        float GetWeaponProcChance(InventoryWeaponData weaponData, ItemRarity rarity,
            InstancedItem instancedItem);

        float GetWeaponCooldownShield(InventoryWeaponData weaponData, ItemRarity rarity,
            InstancedItem instancedItem);

        float GetWeaponCritModifier(InventoryWeaponData weaponData, ItemRarity rarity,
            InstancedItem instancedItem);

        /// <summary>
        /// Only the InstancedItem is passed, so rarity cannot affect this value through the
        /// arguments.
        /// </summary>
        float GetWeaponPierceDamageReduce(InstancedItem instancedItem);

        /// <summary>
        /// Spline shapes are looked up by id, and the next call returns the Transform that holds
        /// weapon splines.
        /// </summary>
        SplineShapeData GetSplineShapeData(SplineShapeID splineShapeID);

        Transform GetWeaponSplineContainer();

        CharacterStat CharacterStat { get; }
        
        /// <summary>
        /// ItemActionBegin and ItemActionEnd take the same InstancedItem argument.
        /// </summary>
        void ItemActionBegin(InstancedItem item);
        
        void ItemActionEnd(InstancedItem item);
        
        IMountingSlot GetMountingSlot(InstancedItem item);
        
        void ItemPlayStatusChanged(InstancedItem item, ItemPlayStatus status);
        
        /// <summary>
        /// Both kinds of power-up come back through out lists: fixed ItemPowerUp entries and
        /// DynamicPowerUpResolverBase entries.
        /// </summary>
        void GetWeaponPowerUps(InstancedItem instancedItem, out List<ItemPowerUp> itemPowerUps,
            out List<DynamicPowerUpResolverBase> dynamicPowerUps);

        /// <summary>
        /// The projectile value comes back as a float, not an int.
        /// </summary>
        float GetWeaponProjectiles(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem);
        /// <summary>
        /// isGetAdditionalScale defaults to false, so callers must pass true to ask for the extra
        /// scaling.
        /// </summary>
        float GetScaledDamage(TieredDamage tieredDamage, bool isGetAdditionalScale = false);

        /// <summary>
        /// Gives two floats as a Vector2 rather than a single multiplier.
        /// </summary>
        Vector2 SupperCritMultiplier { get; }
    }
}
