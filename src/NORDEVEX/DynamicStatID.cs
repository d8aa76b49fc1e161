/*
 * Assigns each dynamic stat a fixed number, from None at 0 up to 45 with no gaps, plus one alias
 * name.
 */
using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Explicit values 0..16. Stored data uses these numbers, so new stats should take 17 and up.
    /// </summary>
    public enum DynamicStatID
    {
        None = 0,
        WeaponCount=1,
        UniqueWeaponCount=2,
        ItemCount=3,
        AccessoryCount=4,
        InventorySlotCount=5,
        InventorySlotFreeCount=6,
        ItemCountByCategory=7,
        StatConversion=8,
        ExtraWeaponCount=9,
        TieredWeaponCount=10,
        TieredItemCount=11,
        TieredAccessoryCount=12,
        KillCount = 13,
        OverHeal = 14, 
        NewInventorySlotCount = 15,
        TakeDamaged = 16,
        /// <summary>
        /// From here the explicit numbering continues one by one, so each new entry follows the
        /// last used number.
        /// </summary>
        ToolCount = 17,
        InventoryCellCount = 18,
        InventoryPermanentCount = 19,
        InventoryUnlockedEmptyCellCount = 20,
        CategoryWeaponCount = 21,
        PowerupRatioScale = 22,
        WeaponRarityCount = 23,
        ToolRarityCount = 24,
        ItemRarityCount = 25,
        EnemiesKilled = 26,
        HowOftenHitted = 27,
        UsingSecondaryStatID = 28,
        ValuePowerUpStat = 29,
        KillCountAsDamage = 30,
        KnockBackResistAsDamage = 31,
        AccessoriesAsDamage = 32,
        HealthRecovery = 33,
        DamageTakenAsDamage = 34,
        Widening = 35,
        ConvertStatToStat = 36,
        PowerUpByWeaponCategory = 37,
        PowerUpByRarityQuality = 38,
        ExtractCategoryByBonusType = 39,
        PowerUpDynamicItemCountByCategory = 40,
        PowerUpDynamicConverter = 41,
        PowerUpDynamicLuckyStat = 42,
        PowerUpDynamicPerEliteKill = 43,
        PowerUpDynamicWeaponKill = 44,
        /// <summary>
        /// ExpPercentBonus holds 45, the highest value, so an added stat would take 46.
        /// </summary>
        ExpPercentBonus = 45,
        /// <summary>
        /// Overheal differs from OverHeal only in case and shares its value 14. A switch cannot
        /// list both names as separate case labels, because they are the same constant.
        /// </summary>
        Overheal = OverHeal
    }
}
