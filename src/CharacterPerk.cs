/*
 * Defines one serializable character trait: a PerkType tag plus a flat set of parameter fields
 * that the perk-handling code reads selectively by kind. The fields are not grouped or validated
 * here, so any field a perk does not use keeps whatever value was serialized.
 */
using System;
using System.Collections.Generic;
using NORDEVEX;

/// <summary>
/// One trait of a character (CharacterData.perks). perkType says what it does; the other fields
/// are its parameters, and each kind reads only the ones it needs.
/// </summary>
[Serializable]
public class CharacterPerk
{
    /// <summary>
    /// Members are numbered from zero in declaration order. Unity stores serialized enums as
    /// integers, so inserting a member before others renumbers every later one in saved perks.
    /// </summary>
    public enum PerkType
    {
        PowerUp,
        PowerUpPercentage,
        PowerUpRandom,
        PowerUpRandomPercentage,
        PowerUpWeapon,
        STAT_POWERUP,
        POWERUP_BONUS,
        DYNAMIC_POWERUP,
        DYNAMIC_STAT_POWERUP,
        DYNAMIC_RESOLVER_POWERUP,
        Dynamic,
        CONVERT_STAT_TO_STAT,
        NULLIFY_POWERUP,
        SCALED_POWERUP,
        ExpPercentBonus,
        DynamicConvertStatToStat,
        RemovePowerUpAtk,
        StealBonusPowerUpAtk,
        WeaponCategoryGainBonusPowerUpPerKill,
        DamagePerItemKill,
        EXPERIENCE_LANDMARK,
        START_WITH_WEAPON_INVENTORY,
        AddExtraStartingItem,
        AUTO_EQUIP_SYNCHRONIZE_RING,
        AUTO_EQUIP_SYNCHRONIZE_WEAPON,
        SYNERGIZE_WEAPONS,
        UseSameAttackSpeedToSlowestWeapon,
        BUY_WITH_HEALTH,
        PayHpToBuyAnItem,
        FractionGoldToHp,
        OldAndWealthy,
        Internal,
        OverhealBehavior,
        ForbidAllBuff,
        ForbidBuff,
        ForbidStat,
        ForbidWeaponCategory,
        ChanceToHealPerKillAlways,
        ChanceToHealPerKillOnCrit,
        FixedHealOnCrit,
        HealChanceAfterDash,
        AOEAttack,
        AOEFeastStatus,
        StasisMiracle,
        /// <summary>
        /// These two add no new value. They are second names for OverhealBehavior and
        /// FractionGoldToHp, so a switch cannot carry case labels for both names of one value.
        /// </summary>
        DODGE_HEALER = OverhealBehavior,
        GOLD_TO_HP_CONVERT = FractionGoldToHp,
    }

    public PerkType perkType;
    public PowerUpStatID powerupStatID;
    public ItemStatID weaponStatID;
    public float value;

    /// <summary>
    /// The secondary group is used by dynamic and conversion kinds together with the primary fields
    /// above.
    /// </summary>
    public DynamicStatID dynamicStatID;
    public PowerUpStatID secondaryStatID;
    public float secondaryValue;
    public DynamicPowerUpResolver resolver;

    public ItemID itemID;
    public ItemRarity rarityValue;
    public ItemTag weaponCategory;
    /// <summary>
    /// This flag inverts the weaponCategory match, as in the NotInCategory/InCategory term choice
    /// of I2TermsUtility.
    /// </summary>
    public bool notContainWeaponCategory;
    public List<ItemTag> categories;
    public ItemTag forbidWeaponCategory;
    public bool exceptCategories;
}
