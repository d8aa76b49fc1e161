/*
 * Builds the localization term keys as plain string concatenation. Enum arguments contribute their
 * member names through ToString. A bool flag appends a fixed suffix, and each method adds its own
 * fixed prefix and suffix, so a key can only be changed together with the matching term in the
 * localization data.
 */
using NORDEVEX;

/// <summary>
/// Builds the I2 Localization term keys of the game's stats, items, tags and character perks.
/// The keys are looked up with TranslationUtil, which falls back when a term is missing.
/// </summary>
public static class I2TermsUtility
{
    /// <summary>
    /// This is an extension on string, so any string can call it. The stat ID arrives already as
    /// text.
    /// </summary>
    public static string GetPowerup(this string powerUpStatID)
    {
        return "PowerUpStat_" + powerUpStatID;
    }

    /// <summary>
    /// For example, a stat named Damage with plural set gives "Item_Stat_Damage_PLURAL", and
    /// without plural gives "Item_Stat_Damage".
    /// </summary>
    public static string GetItemStat(this ItemStatID itemStatID, bool plural = false)
    {
        return "Item_Stat_" + itemStatID + (plural ? "_PLURAL" : "");
    }

    /// <summary>
    /// notContain selects the negated term, for example "Item_Tag_X_Not".
    /// </summary>
    public static string GetItemTag(string tagID, bool notContain = false)
    {
        return "Item_Tag_" + tagID + (notContain ? "_Not" : "");
    }

    public static string GetStatusEffect(StatusEffectID statusEffectID)
    {
        return "StatusEffect_" + statusEffectID;
    }

    public static string GetTermItemName(this InventoryItemData itemData)
    {
        // The prefix is chosen by the runtime type, so a weapon looks up "Weapon_<ItemID>_Name"
        // and every other item looks up "Item_<ItemID>_Name".
        return (itemData is InventoryWeaponData ? "Weapon_" : "Item_") + itemData.ItemID + "_Name";
    }

    public static string GetItemDescription(ItemID itemID)
    {
        return "Item_Description_" + itemID;
    }

    public static string GetItemDescriptionInGame(ItemID itemID)
    {
        return "Item_DescriptionInGame_" + itemID;
    }

    public static string GetItemStatInGame(ItemID itemID, PowerUpStatID statID)
    {
        // Both enum names are joined by an underscore, for example
        // "Item_StatInGame_<ItemID>_<StatID>".
        return "Item_StatInGame_" + itemID + "_" + statID;
    }

    public static string GetItemPowerUpDynamic(string dynamicStatID)
    {
        return "Item_PowerUpDynamic_" + dynamicStatID;
    }

    public static string GetTermFeatureName(FeatureData featureData)
    {
        return "Feature_" + featureData.featureID + "_Name";
    }

    public static string GetCharacterClass(string characterID)
    {
        return "Character_" + characterID + "_Class";
    }

    public static string GetCharacterStat(string statName)
    {
        return "Character_" + statName + "_Stat";
    }

    public static string GetCharacterPerk(string perkType)
    {
        return "Character_" + perkType + "_Perk";
    }

    public static string GetCharacterPerkForbidStat(PowerUpStatID powerUpStatID)
    {
        return "Character_ForbidStat_" + powerUpStatID + "_Perk";
    }

    public static string GetCharacterPerkPowerUpDynamic(string dynamicStatID)
    {
        return "Character_PowerUpDynamic_" + dynamicStatID + "_Perk";
    }

    public static string GetCharacterPerkPowerUpDynamicItemCountByCategory(string dynamicStatID, bool notContainCategory)
    {
        // For example, with notContainCategory set this gives
        // "Character_PowerUpDynamic_<id>_NotInCategory_Perk", and otherwise the "_InCategory"
        // form.
        return "Character_PowerUpDynamic_" + dynamicStatID + (notContainCategory ? "_NotInCategory" : "_InCategory") + "_Perk";
    }

    public static string GetCharacterPerkStatModicationEffectiveness(string moreOrLess)
    {
        // moreOrLess is inserted as given, so callers must pass exactly the word used in the term.
        return "Character_StatModificationEffectiveness_" + moreOrLess + "_Perk";
    }
}
