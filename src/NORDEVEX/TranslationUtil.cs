/*
 * Builds localized display text for item tooltips. It looks up I2 Localization terms, falls back
 * to a bracketed upper-case string when a term is missing, and fills placeholders in the
 * translated text with values computed from item data. The description methods fetch a term, split
 * it into brace-delimited keys with GetListKey and GetKeyValue, and pass each key whose text
 * starts with an enum member name to one of the two Resolve overloads. Each result is then
 * substituted back into the term. Keys may carry extra "@"-separated segments that pick a rule
 * index and a power-up index, or that act as flags such as BaseDamage and NoPrefix. When no style
 * manifest or stat provider is passed in, methods load the manifest from Resources and resolve
 * providers from CoreLifetimeScope.SharedContainer, and most return an empty string if either is
 * still unavailable.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using NORDEVEX.UI;
using VContainer;
using Unity.Entities;
using UnityEngine;
using System.Text;
using System.Linq;

namespace NORDEVEX
{
    /// <summary>
    /// Every member is static and the class keeps no fields, so results depend only on the
    /// arguments, the loaded Resources assets and the shared container's registrations.
    /// </summary>
    public class TranslationUtil
    {
        /// <summary>
        /// Returns the translation of key, or the key upper-cased and wrapped in brackets when I2
        /// returns null or empty. For example, a missing "item_sword" becomes "[ITEM_SWORD]".
        /// Callers test for that leading "[" with StartsWith to detect a missing term.
        /// </summary>
        public static string GetTermTranslationSafe(string key) {
            string result = LocalizationManager.GetTermTranslation(key);
            if (string.IsNullOrEmpty(result)) {
                return "["+key.ToString().ToUpper()+"]";
            } else {
                return result;
            }
        }

        /// <summary>
        /// Same lookup, but the fallback brackets the upper-cased defaultText instead of the key.
        /// For example, a missing term with defaultText "Heals" yields "[HEALS]". defaultText must
        /// be non-null whenever the term is missing, because ToUpper is called on it.
        /// </summary>
        public static string GetTermTranslationSafe(string key, string defaultText) {
            string result = LocalizationManager.GetTermTranslation(key);
            if (string.IsNullOrEmpty(result)) {
                return "[" + defaultText.ToUpper() + "]";
            } else {
                return result;
            }
        }

        /// <summary>
        /// A term whose translation is an empty string counts as absent here, just as a term that
        /// does not exist at all.
        /// </summary>
        public static bool HasI2Key(string key) {
            string result = LocalizationManager.GetTermTranslation(key);
            if (string.IsNullOrEmpty(result)) {
                return false;
            }else {
                return true;
            }
        }

        /// <summary>
        /// Formats one dynamic power-up line. The signed, coloured stat value and the translated
        /// power-up name fill {0} of a template chosen by dynamicStatID, and {1} is filled per type
        /// with a secondary stat, a weapon category or a rarity name. Returns "" when either the
        /// tier colour schemes or the tooltip manifest cannot be loaded.
        /// </summary>
        public static string GetTermTranslationItemDynamicPowerUp(DynamicPowerup dynamicPowerUp, UITooltipStyleManifest styleManifest = null)
        {
            // Local helper that yields "%" for the two percent display modes. It is applied to the
            // secondary stat in the conversion case, while the primary stat's suffix is computed
            // inline below.
            string GetSuffix(PowerUpStatID powerUpStatID)
            {
                StatDisplayMode displayMode = Powerup.GetDisplayMode(powerUpStatID);
                return displayMode switch
                {
                    StatDisplayMode.StatWithSuffixPercent or
                    StatDisplayMode.StatWithSuffixPercentAndFixedPrecision => "%",
                    _ => "",
                };
            }
            // The tier colour schemes are loaded on every call, even though only the rarity branch
            // reads them; if they fail to load, the whole method returns "".
            var colorManifest = Resources.Load<ColorSchemeCollection>("TierColorSchemes");
            if (styleManifest == null) {
                styleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            }

            if(styleManifest == null || colorManifest == null) return "";

            // Translated name of the primary power-up stat, which follows the coloured value in
            // every branch.
            string powerupTerm = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(dynamicPowerUp.powerupStatID.ToString()));
            // The untranslated term key is kept because the rarity branch appends "_Invert" or
            // "_Less" to it to fetch a variant template.
            string itemPowerUpDynamicTerm = I2TermsUtility.GetItemPowerUpDynamic(dynamicPowerUp.dynamicStatID.ToString());
            string term = TranslationUtil.GetTermTranslationSafe(itemPowerUpDynamicTerm);

            // Only positive values get the bonus colour and a "+" prefix; zero and negative values
            // use the negative-value colour with no added sign.
            Color colorValue = dynamicPowerUp.value > 0 ? styleManifest.colorTextStatBonus : styleManifest.colorPanelTextStatValueNegative;

            StatDisplayMode displayMode = Powerup.GetDisplayMode(dynamicPowerUp.powerupStatID);
            var suffix = displayMode switch
            {
                StatDisplayMode.StatWithSuffixPercent or
                StatDisplayMode.StatWithSuffixPercentAndFixedPrecision => "%",
                _ => "",
            };
            // Default fill of {0}. For example, value 5 with a percent display mode gives
            // "<color=#…>+5%</color> Name". Any {1} is left for the branches below, and if
            // dynamicStatID matches none of them the string is returned with {1} still in it.
            term = term.Replace("{0}", $"<color=#{RGUtility.ColorToHex(colorValue)}>{(dynamicPowerUp.value > 0 ? "+" : "" )}{dynamicPowerUp.value}{suffix}</color> {powerupTerm}");
            
            // The conversion case rebuilds term from the shared "PowerUp_Converter" template, so
            // the per-type template and its {0} fill from above are discarded.
            if(dynamicPowerUp.dynamicStatID == DynamicStatID.ConvertStatToStat) {

                // Convert Character Stats
                itemPowerUpDynamicTerm = GetTermTranslationSafe("PowerUp_Converter");
                
                // Name of the stat being converted to, looked up the same way as the primary stat.
                string secondaryPowerupTerm = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(dynamicPowerUp.secondaryStatID.ToString()));
                // {1} receives the secondary value rounded to a whole number with "F0", plus the
                // secondary stat's own suffix and name, with no colour tag. For example, 10.6 with
                // a percent mode gives "11% Name".
                term = itemPowerUpDynamicTerm.Replace("{0}", $"<color=#{RGUtility.ColorToHex(colorValue)}>{(dynamicPowerUp.value > 0 ? "+" : "" )}{dynamicPowerUp.value}{suffix}</color> {powerupTerm}").Replace("{1}", $"{dynamicPowerUp.secondaryValue.ToString("F0") + GetSuffix(dynamicPowerUp.secondaryStatID)} {secondaryPowerupTerm}" );

                return term ?? "";
            }

            // Weapon-category variant: {1} becomes the translated item-tag name for the category's
            // Id; {0} was already filled above.
            if (dynamicPowerUp.dynamicStatID == DynamicStatID.PowerUpByWeaponCategory) {
                string weaponCategoryTerm = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemTag(dynamicPowerUp.weaponCategory.Id));
                term = term.Replace("{1}", $"{weaponCategoryTerm}");

                return term ?? "";
            }

            // Rarity-based variants put the coloured tier name into {1}, optionally switching to
            // an "_Invert" or "_Less" template first.
            if (dynamicPowerUp.dynamicStatID == DynamicStatID.PowerUpByRarityQuality || dynamicPowerUp.dynamicStatID == DynamicStatID.ExtractCategoryByBonusType) {
                ItemRarity tier = dynamicPowerUp.rarityValue;

                // The inverted and "Least" templates show the tier one step lower, clamped at the
                // lowest rarity by the tier > 0 check. For example, rarity value 2 is shown as
                // "Tier 2" instead of "Tier 3".
                if (dynamicPowerUp.invertRarity) {
                    // Re-fetching the template replaces term entirely, which is why {0} is filled
                    // again after this block.
                    term = GetTermTranslationSafe(itemPowerUpDynamicTerm + "_Invert");
                    if (tier > 0) {
                        tier--;
                    }
                }else if(dynamicPowerUp.useRaritySelector && dynamicPowerUp.raritySelector == RaritySelector.Least) {
                    term = GetTermTranslationSafe(itemPowerUpDynamicTerm + "_Less");
                    if (tier > 0) {
                        tier--;
                    }
                }

                
                // GetTierText prints the one-based tier number after the translated
                // "Item_String_Tier" word.
                string qualityName = GetTierText(tier);
                // The text colour scheme is matched by tier. If no scheme has that tier, the name
                // stays uncoloured.
                var tierColor = colorManifest.textSchemes.colors.Find(x => x.tier == tier);
                if (tierColor != null) {
                    qualityName = $"<color=#{RGUtility.ColorToHex(tierColor.colorPrimary)}>{qualityName}</color>";
                }
                // On the non-variant path {0} was already replaced above, so only the {1}
                // replacement has any effect; on the variant paths both placeholders are filled
                // here.
                term = term.Replace("{0}", $"<color=#{RGUtility.ColorToHex(colorValue)}>{(dynamicPowerUp.value > 0 ? "+" : "")}{dynamicPowerUp.value}{suffix}</color> {powerupTerm}")
                    .Replace("{1}", qualityName);
            }

            // Types not handled by any branch return the per-type template with only {0} filled.
            return term;
        }

        /// <summary>
        /// Delegates entirely to the routine's own Description method.
        /// </summary>
        public static string GetTermDescription(ItemBehaviorRoutine behaviorRoutine) {
            return behaviorRoutine.Description();
        }

        /// <summary>
        /// Main tooltip description. A missing translation falls back to itemData.description when
        /// hasDescription is set; otherwise the bracketed fallback still goes through placeholder
        /// resolution. When realValue is true, an instance is given and no provider is passed, the
        /// instance's actual weapon damages are computed so damage placeholders can show them
        /// beside the base values.
        /// </summary>
        public static string GetTermDescription(InventoryItemData itemData, InstancedItem instancedItem, UITooltipStyleManifest manifest = null, IWeaponStatProvider statProvider = null, bool realValue = true)
        {
            string translateKey = I2TermsUtility.GetItemDescription(itemData.ItemID);
            string term = TranslationUtil.GetTermTranslationSafe(translateKey);

            // Any term beginning with "[" is treated as missing, including a real translation that
            // happens to start with a bracket.
            if (term.StartsWith("["))
            {
                if(itemData.hasDescription)
                {
                    return itemData.description;
                }
            }

            // The default value leaves isNotNull false, so damage placeholders show base values
            // only unless the block below fills this in.
            ActualItemParameters actualItemParameters = default;

            // A caller-supplied statProvider skips the real-damage computation entirely and is
            // only forwarded to Resolve.
            if (statProvider == null && instancedItem != null && realValue) {
                InventoryWeaponData itemWeapon = itemData as InventoryWeaponData;

                float secondaryDamage = 0;
                float realDamage = 0;
                float thirdDamage = 0;

                if (itemWeapon != null) {
                    // Any failure while resolving the provider or reading the damages is logged,
                    // and the damages that had not yet been read stay 0.
                    try {
                        statProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
                        secondaryDamage = statProvider.GetWeaponSecondDamage(itemWeapon, instancedItem.Rarity, instancedItem);
                        realDamage = statProvider.GetWeaponDamage(itemWeapon, instancedItem.Rarity, instancedItem);
                        thirdDamage = statProvider.GetWeaponThirdDamage(itemWeapon, instancedItem.Rarity, instancedItem);
                    } catch(Exception) {
                        Debug.Log("Can't resolve");
                    }
                }

                // isNotNull is set even for non-weapon items or after a failure, so real-value
                // display can then compare against zero damages.
                actualItemParameters = new ActualItemParameters { secondaryDamage = secondaryDamage, realDamage = realDamage, isNotNull = true, thirdDamage = thirdDamage };
            }

            // Each enum member name serves as a key prefix, and the Contains check skips members
            // the term never mentions. Because GetKeyValue matches with StartsWith, a name that is
            // a prefix of another, such as SECONDARY_SecondaryDamage and
            // SECONDARY_SecondaryDamageModifier, also collects the longer keys. The member that
            // comes first in enum value order then resolves and replaces them.
            foreach (TypeKeyDescription type in Enum.GetValues(typeof(TypeKeyDescription)))
            {
                if (!term.Contains(type.ToString()))
                    continue;

                // Each key is the whole text between the braces, "@" segments included. A key
                // written twice is listed twice: the first Replace swaps every occurrence, so the
                // second pass resolves it again but finds nothing left to replace.
                foreach (string key in GetKeyValue(term, type))
                {
                    // Items without an instance are resolved at Common rarity.
                    string result = Resolve(type, key, itemData, instancedItem?.Rarity ?? ItemRarity.Common, manifest, actualItemParameters, statProvider);
                    term = term.Replace("{" + key + "}", result);
                }
            }

            return term;
        }

        /// <summary>
        /// Variant that translates the fixed "Item_Description_{typeTerms}_Terms" entry. It
        /// resolves placeholders with default parameters (isNotNull false) and no provider, so
        /// damage keys show base values only and Resolve fetches the weapon stat provider from the
        /// container itself.
        /// </summary>
        public static string GetTermDescription(InventoryItemData itemData, InstancedItem instancedItem, UITooltipStyleManifest manifest, DescriptionTerms typeTerms) {

            // A missing entry yields the bracketed upper-cased key, which contains no braces, so
            // no placeholders are found and the bracketed text is returned as is.
            string term = TranslationUtil.GetTermTranslationSafe($"Item_Description_{typeTerms}_Terms") ?? "";

            foreach (TypeKeyDescription type in Enum.GetValues(typeof(TypeKeyDescription))) {
                if (!term.Contains(type.ToString()))
                    continue;

                foreach (string key in GetKeyValue(term, type)) {
                    string result = Resolve(type, key, itemData, instancedItem?.Rarity ?? ItemRarity.Common, manifest, new(), null);
                    term = term.Replace("{" + key + "}", result);
                }
            }

            return term;
        }

        /// <summary>
        /// In-game variant that resolves DescriptionInGameType keys against live character stats.
        /// It returns "" when no manifest can be loaded or no character stat provider can be
        /// resolved.
        /// </summary>
        public static string GetTermDescriptionInGame(InventoryItemData itemData, InstancedItem instancedItem, UITooltipStyleManifest tooltipStyleManifest, ICharacterStatProvider characterStatProvider)
        {
            if(tooltipStyleManifest == null) {
                tooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            }
            if (characterStatProvider == null)
            {
                characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            }

            if (tooltipStyleManifest == null || characterStatProvider == null) {
                return "";
            }

            string translateKey = I2TermsUtility.GetItemDescriptionInGame(itemData.ItemID);
            
            // On a missing term the bracketed fallback is built from the upper-cased
            // descriptionInGame text, so descriptionInGame must be non-null in that case.
            string term = TranslationUtil.GetTermTranslationSafe(translateKey, itemData.descriptionInGame);

            // With hasDescriptionInGame set, a missing term returns itemData.description;
            // otherwise the bracketed text is resolved and returned.
            if (term.StartsWith("["))
            {
                if (itemData.hasDescriptionInGame)
                {
                    return itemData.description;
                }
            }

            foreach (DescriptionInGameType type in Enum.GetValues(typeof(DescriptionInGameType)))
            {
                if (!term.Contains(type.ToString()))
                    continue;

                foreach (string key in GetKeyValue(term, type))
                {
                    string result = Resolve(type, key, itemData, tooltipStyleManifest, characterStatProvider, out string formula, instancedItem);
                    // Every resolved key appends a space and that key's formula to the end of the
                    // whole string, even when the formula is empty. For example, two keys with no
                    // formula leave two trailing spaces.
                    term = term.Replace("{" + key + "}", result) + " " + formula;
                }
            }

            return term;
        }

        /// <summary>
        /// Same flow as GetTermDescriptionInGame, but the term is looked up per item and stat, and
        /// the translation is preceded by a colour tag in the stat-label colour.
        /// </summary>
        public static string GetTermStatInGame(InventoryItemData itemData, InstancedItem instancedItem, UITooltipStyleManifest tooltipStyleManifest, ICharacterStatProvider characterStatProvider, PowerUpStatID statID)
        {
            if (tooltipStyleManifest == null)
            {
                tooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            }
            if (characterStatProvider == null)
            {
                characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            }

            if (tooltipStyleManifest == null || characterStatProvider == null)
            {
                return "";
            }

            string translateKey = I2TermsUtility.GetItemStatInGame(itemData.ItemID, statID);

            // Only an opening colour tag is added here; anything after it renders in the label
            // colour until the translation itself closes the tag.
            string term = $"<color=#{RGUtility.ColorToHex(tooltipStyleManifest.colorTextStatLabel)}>" + TranslationUtil.GetTermTranslationSafe(translateKey, itemData.descriptionInGame);

            if (term.StartsWith("["))
            {
                if (itemData.hasDescriptionInGame)
                {
                    return itemData.description;
                }
            }

            foreach (DescriptionInGameType type in Enum.GetValues(typeof(DescriptionInGameType)))
            {
                if (!term.Contains(type.ToString()))
                    continue;

                foreach (string key in GetKeyValue(term, type))
                {
                    // No instance is passed, so DynamicResolver keys reach the resolver with a
                    // null instancedItem.
                    string result = Resolve(type, key, itemData, tooltipStyleManifest, characterStatProvider, out string formula);
                    term = term.Replace("{" + key + "}", result) + " " + formula;
                }
            }

            return term;
        }

        /// <summary>
        /// Filters GetListKey's brace tokens down to those whose inner text starts with type's
        /// name, with the braces stripped. For example, under RULE_PowerUp, "{RULE_PowerUp@1@0}"
        /// yields "RULE_PowerUp@1@0". T is used only through ToString, so either placeholder enum
        /// works.
        /// </summary>
        private static List<string> GetKeyValue<T>(string text, T type)
        {
            List<string> keyList = new List<string>();
            var lists = GetListKey(text);

            foreach (var key in lists)
            {
                
                // TrimStart and TrimEnd remove every leading and trailing brace, not just one of
                // each.
                string keyValue = key.TrimStart('{');
                keyValue = keyValue.TrimEnd('}');

                if (keyValue.StartsWith(type.ToString()))
                {
                    keyList.Add(keyValue);
                }
            }

            return keyList;
        }

        /// <summary>
        /// Turns one TypeKeyDescription key into display text. Segment 1 of the key is a rule
        /// index, segment 2 a power-up index, and flag words (BaseDamage, NoPrefix, ThirdDamage,
        /// SuperCritModifierScale) count only as whole segments. Types with no branch return "".
        /// Missing stats usually print "??", "??s" or "??%".
        /// </summary>
        private static string Resolve(TypeKeyDescription type, string key, InventoryItemData itemData, ItemRarity rarity, UITooltipStyleManifest manifest, ActualItemParameters actualItemParameters, IWeaponStatProvider statProvider)
        {
            if (manifest == null) {
                manifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            }
            if (statProvider == null) {
                statProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
            }
            if (manifest == null || statProvider == null) {
                return "";
            }

            string value = "";

            // For example, "RULE_Description@0@1@NoPrefix" splits into ["RULE_Description", "0",
            // "1", "NoPrefix"].
            string[] valueSplit = key.Split("@");

            int ruleIndex = 0;
            int powerUpStatIndex = 0;

            // A non-numeric segment in an index position resets both indices to 0, even when the
            // first one parsed. For example, "ICON_MagicPower@BaseDamage" makes int.Parse throw,
            // so both indices are 0.
            try
            {
                ruleIndex = valueSplit.Length > 1 ? int.Parse(valueSplit[1]) : 0;
                powerUpStatIndex = valueSplit.Length > 2 ? int.Parse(valueSplit[2]) : 0;
            }
            catch (Exception)
            {
                ruleIndex = 0;
                powerUpStatIndex = 0;
            }

            // Attack speed is read from the weapon's secondary stats at this rarity and printed
            // with one decimal and "s", so 1.5 becomes "1.5s".
            if (type == TypeKeyDescription.SECONDARY_AttackSpeed)
            {
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon && InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ItemStat_AA_AttackSpeed, out float attackSpeed))
                {
                    value = attackSpeed.ToString("F1") + "s";
                }
                else
                {
                    value = "??s";
                }
            }
            else if (type == TypeKeyDescription.SECONDARY_SecondaryDamage)
            {
                // Secondary damage is the base value at this rarity, optionally scaled by the
                // damage modifier. When instance values exist and differ after rounding, the real
                // value is shown first, coloured, followed by " | " and the base value.
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon)
                {
                    float secondaryDamage = 0;
                    float realDamageValue = 0;
                    TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(itemWeapon.secondaryDamage, rarity);

                    // The BaseDamage flag skips the modifier for both the base and the real value.
                    if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon1 && InventoryItemData.GetKeyedTieredValue(itemWeapon1.secondaryStats, rarity, ItemStatID.ItemStat_AA_DamageModifier, out float multiply) && !valueSplit.Contains("BaseDamage"))
                    {
                        secondaryDamage = tieredDamage.baseDamage * multiply;

                        realDamageValue = actualItemParameters.secondaryDamage * multiply;
                    }
                    else
                    {
                        secondaryDamage = tieredDamage.baseDamage;
                        realDamageValue = actualItemParameters.secondaryDamage;
                    }

                    // Only the real value is clamped to at least 0; the base value is printed as
                    // computed.
                    realDamageValue = Mathf.Max(0, realDamageValue);

                    // Worked example: base 40 and modifier 1.5 give 60, and real 50 × 1.5 gives
                    // 75. The rounded values differ and the real one is higher, so the result is
                    // "<color=#bonus>75</color> | 60".
                    bool isShowReal = (Mathf.RoundToInt(secondaryDamage) != Mathf.RoundToInt(realDamageValue)) && actualItemParameters.isNotNull;
                    Color realColor = (Mathf.RoundToInt(secondaryDamage) < Mathf.RoundToInt(realDamageValue)) ? manifest.colorTextStatBonus : manifest.colorPanelTextStatValueNegative;

                    value = (isShowReal ? $"<color=#{RGUtility.ColorToHex(realColor)}>{Mathf.RoundToInt(realDamageValue)}</color> | " : "") + secondaryDamage.ToString("F0");
                }
                else
                {
                    value = "??s";
                }
            }
            else if (type == TypeKeyDescription.SECONDARY_BonusAttackSpeed)
            {
                // This modifier is already in percent units and is printed whole, with "+" only
                // when positive, so 15 becomes "+15%".
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon && InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ItemStat_AA_AttackSpeedModifier, out float modifer))
                {
                    value = (modifer > 0 ? "+" : "") + modifer.ToString("F0") + "%";
                }
                else
                {
                    value = "??s";
                }
            }
            else if (type == TypeKeyDescription.SECONDARY_BonusDamage)
            {
                // The damage bonus is printed as a rounded whole number with no sign or suffix.
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon && InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ItemStat_AA_DamageBonus, out float damageBonus))
                {
                    value = damageBonus.ToString("F0");
                }
                else
                {
                    value = "??s";
                }
            }
            else if (type == TypeKeyDescription.SECONDARY_ProcChance)
            {
                // The proc chance is stored as a fraction and scaled to a whole percent, so 0.25
                // becomes "25%".
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon && InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ItemStat_AA_ProcChance, out float procChance))
                {
                    float valueConvert = procChance * 100;
                    value = valueConvert.ToString("F0") + "%";
                }
                else
                {
                    value = "??%";
                }
            }
            else if (type == TypeKeyDescription.SECONDARY_ProcDuration) {
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon && InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ProcDuration, out float procAmount)) {
                    // Reads the proc-duration stat and prints it with default float formatting,
                    // with no precision or suffix.
                    value = procAmount.ToString();
                } else {
                    value = "??%";
                }
            } else if (type == TypeKeyDescription.SECONDARY_BounceChance)
            {
                // The bounce chance is a fraction like the proc chance, so 0.1 becomes "10%".
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon && InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ItemStat_AA_BounceChance, out float bounceChance))
                {
                    float valueConvert = bounceChance * 100;
                    value = valueConvert.ToString("F0") + "%";
                }
                else
                {
                    value = "??%";
                }
            }
            else if (type == TypeKeyDescription.SECONDARY_PierceDamage)
            {
                // Pierce damage is already in percent units, so it is rounded but not scaled.
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon && InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ItemStat_AA_PierceDamage, out float pierceDamage))
                {
                    value = pierceDamage.ToString("F0") + "%";
                }
                else
                {
                    value = "??%";
                }
            }
            
            else if (type == TypeKeyDescription.RULE_Description)
            {
                // Reads a value and item stat from the combination rule at ruleIndex, taken either
                // from the rarity-filtered adjacent bonuses or from the rule's itemPowerUps.
                // Out-of-range indices throw, and the catch logs the error and substitutes the
                // item's description text.
                try
                {
                    float powerupValue = 0;
                    ItemStatID itemStatId = ItemStatID.None;

                    if (itemData.combinationData.rules[ruleIndex].useTieredAdjacentBonus) {
                        var tieredList = itemData.combinationData.adjacentBonuses.Find(x => x.ruleIndex == ruleIndex);
                        if (tieredList != null) {
                            // Bonuses are first filtered to the current rarity, then the
                            // powerUpStatIndex-th match is taken. For example, tiers [Common,
                            // Rare, Common] at Common with index 1 pick the third entry. If no
                            // bonus list has this ruleIndex, the value stays 0 and the stat stays
                            // None.
                            var tieredOfTier = tieredList.bonuses.Where(bonus => bonus.tier == rarity).ElementAt(powerUpStatIndex);

                            powerupValue = tieredOfTier.value;
                            itemStatId = tieredOfTier.itemPowerUp;
                        }
                    } else {
                        powerupValue = itemData.combinationData.rules[ruleIndex].itemPowerUps[powerUpStatIndex].value;
                        itemStatId = itemData.combinationData.rules[ruleIndex].itemPowerUps[powerUpStatIndex].itemStatID;
                    }

                    // Only the fixed-precision percent mode adds "%" here, whereas RULE_PowerUp
                    // also accepts StatWithSuffixPercent.
                    string suffix = Powerup.GetDisplayMode(itemStatId) == StatDisplayMode.StatWithSuffixPercentAndFixedPrecision ? "%" : "";

                    if (valueSplit.Contains("BaseDamage"))
                        suffix = "";

                    // Values below 1 are treated as fractions and multiplied by 100, so 0.15
                    // becomes 15, while 1 and above print unchanged. Zero and negative values also
                    // take the multiplication, so −2 becomes −200.
                    powerupValue = powerupValue < 1 ? powerupValue * 100 : powerupValue;

                    // "+" is added only for positive values; negative values already carry their
                    // own minus sign from the number.
                    var prefix = powerupValue > 0 ? "+" : "";

                    if (valueSplit.Contains("NoPrefix"))
                        prefix = "";

                    // The number is printed with default float formatting, so a non-integer result
                    // keeps its decimals.
                    value = string.Format("{0}{1}{2}", prefix, powerupValue, suffix);
                }
                catch (Exception e)
                {
                    Debug.LogError("TranslationResolve Error " + e.ToString());
                    value = itemData.description ?? "";
                }

            }
            else if (type == TypeKeyDescription.RULE_PowerUp)
            {
                // Same rule and adjacent-bonus sourcing as RULE_Description, but reading power-up
                // entries and their PowerUpStatID.
                try
                {
                    float powerupValue = 0;
                    PowerUpStatID powerupStatsId = 0;

                    if (itemData.combinationData.rules[ruleIndex].useTieredAdjacentBonus) {
                        var tieredList = itemData.combinationData.adjacentBonuses.Find(x => x.ruleIndex == ruleIndex);
                        if (tieredList != null) {
                            var tieredOfTier = tieredList.bonuses.Where(bonus => bonus.tier == rarity).ElementAt(powerUpStatIndex);

                            powerupValue = tieredOfTier.value;
                            powerupStatsId = tieredOfTier.powerUp;
                        }
                    } else {
                        powerupValue = itemData.combinationData.rules[ruleIndex].powerUps[powerUpStatIndex].value;
                        powerupStatsId = itemData.combinationData.rules[ruleIndex].powerUps[powerUpStatIndex].powerupStatID;
                    }

                    StatDisplayMode displayMode = Powerup.GetDisplayMode(powerupStatsId);
                    string suffix = displayMode switch
                    {
                        StatDisplayMode.StatWithSuffixPercent or
                        StatDisplayMode.StatWithSuffixPercentAndFixedPrecision => "%",
                        _ => "",
                    };

                    // Despite its name, this variable holds the sign prefix. It is decided before
                    // the ×100 scaling, which never changes the sign.
                    var colorValue = powerupValue > 0 ? "+" : "";

                    powerupValue = powerupValue < 1 ? powerupValue * 100 : powerupValue;
                    
                    // The output order is sign, value, suffix; for example, 0.2 with a percent
                    // mode gives "+20%".
                    value = string.Format("{2}{0}{1}", powerupValue, suffix, colorValue);
                }
                catch (Exception e)
                {
                    Debug.LogError("TranslationResolve Error " + e.ToString());
                    value = itemData.description ?? "";
                }

            }
            else if (type == TypeKeyDescription.STAT_DamageBonusPerKill)
            {
                // Non-weapon items return "" directly instead of going through the shared return.
                if (itemData is not InventoryWeaponData weaponData)
                {
                    return "";
                }

                // The tiered bonus is truncated to an int, so 2.7 prints "+2". With no entry for
                // this tier it falls back to 1, and the untiered case always prints "+1".
                if (weaponData.useTieredDamageBonusPerKill) {
                    var tieredValue = InventoryItemData.GetTieredPerKillCountValue(weaponData.tieredDamageBonusPerKill, rarity);
                    float currentBonus = ( tieredValue )?.value ?? 1;

                    value = $"+{((int)currentBonus)}";
                } else {
                    value = "+1";
                }
            }
            else if (type == TypeKeyDescription.STAT_AttackSpeedBonusPerKill)
            {
                if (itemData is not InventoryWeaponData weaponData)
                {
                    return "";
                }
                // Same rules as the damage-per-kill case, applied to the attack-speed tier table.
                if (weaponData.useTieredAttackSpeedBonusPerKill)
                {
                    var tieredValue = InventoryItemData.GetTieredPerKillCountValue(weaponData.tieredAttackSpeedBonusPerKill, rarity);
                    float currentBonus = (tieredValue)?.value ?? 1;

                    value = $"+{((int)currentBonus)}";
                }
                else
                {
                    value = "+1";
                }
            }
            else if (type == TypeKeyDescription.ITEM_KillCountEnemy)
            {
                // The kill count is the reciprocal of the per-kill bonus, rounded half away from
                // zero: 0.2 gives 5, 0.3 gives 3, and 0 gives 0. The tiered table, when enabled,
                // overrides this with its killCount, or 0 if the tier has no entry.
                if (itemData is not InventoryWeaponData weaponData)
                {
                    return "";
                }

                float rawValue = weaponData.damageBonusPerKill;

                int killCount = rawValue != 0 ? (int)Math.Round(1 / rawValue, 0, MidpointRounding.AwayFromZero) : 0;

                if (weaponData.useTieredDamageBonusPerKill) {
                    killCount = InventoryItemData.GetTieredPerKillCountValue(weaponData.tieredDamageBonusPerKill, rarity)?.killCount ?? 0;
                }

                value = $"{killCount}";
            }
            else if (type == TypeKeyDescription.ITEM_KillCountAttackSpeed)
            {
                // Same reciprocal rule as the damage kill count, applied to the attack-speed
                // fields.
                if (itemData is not InventoryWeaponData weaponData)
                {
                    return "";
                }

                float rawValue = weaponData.attackSpeedBonusPerKill;

                int killCount = rawValue != 0 ? (int)Math.Round(1 / rawValue, 0, MidpointRounding.AwayFromZero) : 0;

                if (weaponData.useTieredAttackSpeedBonusPerKill) {
                    killCount = InventoryItemData.GetTieredPerKillCountValue(weaponData.tieredAttackSpeedBonusPerKill, rarity)?.killCount ?? 0;
                }


                value = $"{killCount}";
            }
            else if (type == TypeKeyDescription.POWERUP_Piece)
            {
                // Uses the same ×100 fraction rule and sign prefix as RULE_PowerUp, applied to the
                // item's own SpellsPerCast power-up.
                StatDisplayMode displayMode = Powerup.GetDisplayMode(PowerUpStatID.ItemStat_RS_SpellsPerCast);
                string suffix = displayMode switch
                {
                    StatDisplayMode.StatWithSuffixPercent or
                    StatDisplayMode.StatWithSuffixPercentAndFixedPrecision => "%",
                    _ => "",
                };

                var pu = itemData.powerups.Find(pu => pu.powerupStatID == PowerUpStatID.ItemStat_RS_SpellsPerCast);

                float powerupValue = pu.value;

                powerupValue = powerupValue < 1 ? powerupValue * 100 : powerupValue;

                var colorValue = powerupValue > 0 ? "+" : "";

                value = string.Format("{2}{0}{1}", powerupValue, suffix, colorValue);
            }

            
            else if (type == TypeKeyDescription.ICON_MagicPower)
            {
                // The magic scale is turned into a percent, optionally multiplied by the damage
                // modifier unless BaseDamage is present, then rounded. For example, 0.5 with
                // modifier 1.2 gives "60% <sprite name=ICON_MagicPower>". With NoPrefix only the
                // sprite remains.
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon)
                {
                    TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(itemWeapon.secondaryDamage, rarity);

                    float damageScaleMagic = tieredDamage.magicScale * 100;

                    if (InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ItemStat_AA_DamageModifier, out float multiply) && !valueSplit.Contains("BaseDamage"))
                    {
                        damageScaleMagic *= multiply;
                    }

                    value = (valueSplit.Contains("NoPrefix") ? "" : Mathf.RoundToInt(damageScaleMagic).ToString() + "%") + " <sprite name=ICON_MagicPower>";
                } else {
                    value = "";
                }
            }
            
            else if (type == TypeKeyDescription.ICON_MeleePower)
            {
                // The strength scale is multiplied by 100 and printed with default float
                // formatting, with no rounding and no modifier.
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon)
                {
                    TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(itemWeapon.secondaryDamage, rarity);

                    value = $"{tieredDamage.strengthScale * 100}% <sprite name=ICON_MeleePower>";
                } else {
                    value = "";
                }
            }
            
            else if (type == TypeKeyDescription.ICON_ProjectilePower)
            {
                // The ThirdDamage flag reads the dexterity scale from the third damage table
                // instead of the secondary one.
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon)
                {
                    if (valueSplit.Contains("ThirdDamage")) {
                        TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(itemWeapon.thirdDamage, rarity);

                        value = $"{tieredDamage.dexterityScale * 100}% <sprite name=ICON_ProjectilePower>";
                    } else {
                        TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(itemWeapon.secondaryDamage, rarity);

                        value = $"{tieredDamage.dexterityScale * 100}% <sprite name=ICON_ProjectilePower>";
                    }
                } else {
                    value = "";
                }
            }

            else if (type == TypeKeyDescription.SECONDARY_ProcAmount)
            {
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon && InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ItemStat_AA_ProcAmount, out float procAmount))
                {
                    value = procAmount.ToString("F0");
                }
                else
                {
                    value = "??%";
                }
            }

            else if (type == TypeKeyDescription.DYNAMIC_POWERUP)
            {
                // Not wrapped in a try, so out-of-range rule or power-up indices propagate out of
                // the description call.
                value = itemData.combinationData.rules[ruleIndex].itemDynamicPowerUps[powerUpStatIndex].GetDescription(0, rarity);
            }
            else if(type == TypeKeyDescription.ELITE_Count) {
                // Prints the kill-elite power-up's value as a whole number, or "??" when the item
                // has no such power-up.
                int index = itemData.powerups.FindIndex(x => x.powerupStatID == PowerUpStatID.ItemStat_WS_KillEliteOrMinibossToUnlockPowerUp);
                
                if(index != -1) {
                    Powerup value1 = itemData.powerups[index];

                    value = value1.value.ToString("F0");
                }else {
                    value = "??";
                }
            }
            else if (type == TypeKeyDescription.POWERUPS_ContextItem) {
                // Builds a comma-separated list of "value+suffix name" entries. "??" remains when
                // the list is null or empty, or when the last entry's stat is None.
                value = "??";
                var builder = new StringBuilder();

                if(itemData.contextItemPowerups != null && itemData.contextItemPowerups.Count > 0) {
                    var lastItem = itemData.contextItemPowerups.LastOrDefault();

                    if (lastItem.itemStatID != ItemStatID.None) {

                        foreach (ItemPowerUp itemValue in itemData.contextItemPowerups) {
                            // The end of the list is detected by comparing ToString with the last
                            // entry, so any earlier entry with the same ToString also drops its
                            // separator.
                            bool isEnd = lastItem.ToString() == itemValue.ToString();

                            string statName = GetTermTranslationSafe(I2TermsUtility.GetItemStat(itemValue.itemStatID));

                            builder.Append($"{itemValue.value}{Powerup.GetSuffix(itemValue.itemStatID)} {statName}{(isEnd ? "" : ", ")}");
                        }

                        value = builder.ToString();
                    }
                }
                
            }
            else if(type == TypeKeyDescription.CUSTOMDES_FireDamage_Percent) {
                value = "??";

                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon) {
                    // Reads the custom description value at index 0 for fire damage as a fraction.
                    // 0.25 becomes "25%", and 0 leaves "??".
                    float fireDamage = InventoryItemData.GetCustomDesValue(itemWeapon.customDesDatas, 0, CustomDesType.FireDamage, out float modifier);

                    if(fireDamage != 0) {
                        float valueConvert = fireDamage * 100;

                        value = valueConvert.ToString() + "%";
                    }
                }
            }
            else if (type == TypeKeyDescription.CUSTOMDES_IceDamage_Percent) {
                value = "??";

                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon) {
                    float iceDamage = InventoryItemData.GetCustomDesValue(itemWeapon.customDesDatas, 0, CustomDesType.IceDamage, out float modifier);

                    if (iceDamage != 0) {
                        float valueConvert = iceDamage * 100;

                        value = valueConvert.ToString() + "%";
                    }
                }
            }
            else if (type == TypeKeyDescription.CUSTOMDES_FireDamage) {
                value = "??";

                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon) {
                    // Flat fire damage is the base of the main damage table times the fire
                    // fraction, rounded: 80 × 0.25 gives "20".
                    float fireDamage = InventoryItemData.GetCustomDesValue(itemWeapon.customDesDatas, 0, CustomDesType.FireDamage, out float _, true);
                    TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(itemWeapon.damage, rarity);
                 

                    if (fireDamage != 0 && tieredDamage != null) {
                        value = Mathf.RoundToInt(tieredDamage.baseDamage * fireDamage).ToString();
                    }
                }
            }
            else if(type == TypeKeyDescription.CUSTOMDES_FireDamage_Duration) {
                value = "??";

                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon) {
                    // Only the out parameter of this lookup is used; it holds the duration, and 0
                    // leaves "??".
                    InventoryItemData.GetCustomDesValue(itemWeapon.customDesDatas, 0, CustomDesType.FireDamage, out float duration, true);

                    if (duration != 0) {
                        value = duration.ToString();
                    }
                }
            }
            else if(type == TypeKeyDescription.SECONDARY_SecondaryDamageModifier) {
                // The fraction becomes a signed whole number with no percent sign: 0.15 gives
                // "+15", −0.2 gives "-20", and 0 gives "+0".
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon && InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ItemStat_AA_SecondaryDamageModifier, out float value1)) {
                    value = (value1 < 0 ? "-" : "+") + Mathf.Abs(Mathf.RoundToInt(value1 * 100)).ToString();
                }
                else {
                    value = "??%";
                }
            }
            else if(type == TypeKeyDescription.NATIVE_RESOLVER) {
                // Any failure, including an index beyond nativeResolvers, yields "".
                try {
                    value = itemData.nativeResolvers[ruleIndex].GetDescription(0);
                } catch (Exception) {
                    value = "";
                }
            }
            else if(type == TypeKeyDescription.CHARACTERSTATSCALING) {
                try {

                    // Only the y component is shown, rounded with an "x" suffix, and only when the
                    // SuperCritModifierScale flag is present; without the flag the value stays "".
                    // An exception yields "0".
                    Vector2 value1 = statProvider.SupperCritMultiplier;

                    if (valueSplit.Contains("SuperCritModifierScale"))
                        value = $"{Mathf.RoundToInt(value1.y)}x";

                } catch {
                    value = "0";
                }
                
            }
            else if (type == TypeKeyDescription.ICON_Armor)
            {
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon)
                {

                    // Exactly one ArmorAttribute entry must exist. Single throws on none or on
                    // several, and the catch then yields "".
                    List<AdditionalScaleTieredDamage> additionalScales = InventoryItemData.GetTieredDamage(itemWeapon.damage, rarity).additionalScaleList;
                    try {
                        float scale = additionalScales.Single(astd => astd.additionalScaleID == PowerUpStatID.AdditionalScale_ArmorAttribute).additionalScale;

                        value = $"{scale * 100}% <sprite name=ICON_Armor>";
                    } catch {
                        value = "";
                    }

                }
                else
                {
                    value = "";
                }
            }
            else if (type == TypeKeyDescription.WEAPON_ActualDamage)
            {
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon)
                {
                    TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(itemWeapon.damage, rarity);

                    // Uses the main damage table with no modifier and no clamp, and shows the real
                    // damage only when instance values were computed.
                    if (actualItemParameters.isNotNull) {
                        bool isShowReal = (Mathf.RoundToInt(tieredDamage.baseDamage) != Mathf.RoundToInt(actualItemParameters.realDamage));
                        Color realColor = (Mathf.RoundToInt(tieredDamage.baseDamage) < Mathf.RoundToInt(actualItemParameters.realDamage)) ? manifest.colorTextStatBonus : manifest.colorPanelTextStatValueNegative;

                        value = (isShowReal ? $"<color=#{RGUtility.ColorToHex(realColor)}>{Mathf.RoundToInt(actualItemParameters.realDamage)}</color> | " : "") + tieredDamage.baseDamage.ToString("F0");
                    }else {
                        value = tieredDamage.baseDamage.ToString("F0");
                    }
                }
                else
                {
                    value = "??%";
                }
            }
            else if (type == TypeKeyDescription.TERMS_Supercrit)
            {

                // Shows the term named by the enum member, translated, bold, in the game-term
                // colour and with tightened character spacing.
                Color colorValue = manifest.colorTermGame;
                value = "<cspace=-0.04em><b><color=#" + RGUtility.ColorToHex(colorValue) + ">" + GetTermTranslationSafe(type.ToString()) + "</color></b></cspace>";
            }
            else if (type == TypeKeyDescription.TERMS_Cold)
            {

                Color colorValue = manifest.colorTermGame;
                value = "<cspace=-0.04em><b><color=#" + RGUtility.ColorToHex(colorValue) + ">" + GetTermTranslationSafe(type.ToString()) + "</color></b></cspace>";
            }
            else if (type == TypeKeyDescription.SECONDARY_LastHitCriticalDamage)
            {
                // The fraction becomes a signed percent, so 0.5 gives "+50%" and −0.1 gives
                // "-10%".
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon && InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ItemStat_AA_LastHitCriticalDamage, out float value1))
                {
                    value = (value1 < 0 ? "-" : "+") + Mathf.Abs(Mathf.RoundToInt(value1 *100)).ToString() + "%";
                }
                else
                {
                    value = "??%";
                }
            }
            else if (type == TypeKeyDescription.STAT_Bounce)
            {
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon)
                {
                    // The tiered bounce count is truncated to an int before printing.
                    value = $"{(int)InventoryItemData.GetTieredValue(itemWeapon.bounces, rarity, 0)}";
                }
                else
                {
                    value = "??";
                }
            }
            else if (type == TypeKeyDescription.SECONDARY_BounceDamageLoss)
            {
                // The sign is inverted for display: a stored loss of 20 prints "-20%" and a stored
                // −20 prints "+20%".
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon && InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ItemStat_AA_BounceDamageLoss, out float damageLoss))
                {
                    value = (damageLoss < 0 ? "+" : "-") + Mathf.Abs(Mathf.RoundToInt(damageLoss)).ToString() + "%";
                }
                else
                {
                    value = "??%";
                }
            }
            else if (type == TypeKeyDescription.SECONDARY_PierceDamageLossFixed)
            {
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon && InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ItemStat_AA_DamageLossFixed, out float damageLoss))
                {
                    // The stored loss is already in percent units and is printed with a fixed
                    // minus prefix.
                    value = "-" + damageLoss.ToString("F0") + "%";
                }
                else
                {
                    value = "??%";
                }
            }
            else if (type == TypeKeyDescription.THIRD_ThirdDamage)
            {
                // Mirrors the secondary-damage logic using the third damage table and the real
                // third damage, while the damage modifier still comes from the secondary stats.
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon)
                {
                    float thirdDamageValue = 0;
                    float realDamageValue = 0;
                    TieredDamage tieredDamage = InventoryItemData.GetTieredDamage(itemWeapon.thirdDamage, rarity);

                    if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon1 && InventoryItemData.GetKeyedTieredValue(itemWeapon1.secondaryStats, rarity, ItemStatID.ItemStat_AA_DamageModifier, out float multiply) && !valueSplit.Contains("BaseDamage"))
                    {
                        thirdDamageValue = tieredDamage.baseDamage * multiply;

                        realDamageValue = actualItemParameters.thirdDamage * multiply;
                    }
                    else
                    {
                        thirdDamageValue = tieredDamage.baseDamage;
                        realDamageValue = actualItemParameters.thirdDamage;
                    }

                    realDamageValue = Mathf.Max(0, realDamageValue);

                    bool isShowReal = (Mathf.RoundToInt(thirdDamageValue) != Mathf.RoundToInt(realDamageValue)) && actualItemParameters.isNotNull;
                    Color realColor = (Mathf.RoundToInt(thirdDamageValue) < Mathf.RoundToInt(realDamageValue)) ? manifest.colorTextStatBonus : manifest.colorPanelTextStatValueNegative;

                    value = (isShowReal ? $"<color=#{RGUtility.ColorToHex(realColor)}>{Mathf.RoundToInt(realDamageValue)}</color> | " : "") + thirdDamageValue.ToString("F0");
                }
                else
                {
                    value = "??s";
                }
            }
            else if (type == TypeKeyDescription.SECONDARY_MoveSpeedReduced)
            {
                // The modifier is a speed multiplier, and the reduction shown is (1 − m) × 100:
                // 0.7 gives "30%".
                if (itemData as InventoryWeaponData is InventoryWeaponData itemWeapon && InventoryItemData.GetKeyedTieredValue(itemWeapon.secondaryStats, rarity, ItemStatID.ItemStat_AA_MoveSpeedModifier, out float modifier))
                {
                    value = ((1 - modifier) * 100).ToString("F0") + "%";
                }
                else
                {
                    value = "??s";
                }
            }

            return value;
        }

        /// <summary>
        /// Resolves one DescriptionInGameType key. formula is set only by the Formula branch, and
        /// failures are logged and leave value "".
        /// </summary>
        private static string Resolve(DescriptionInGameType type, string key, InventoryItemData itemData, UITooltipStyleManifest tooltipStyleManifest, ICharacterStatProvider characterStatProvider, out string formula, InstancedItem instancedItem = null) {
            string value = "";
            formula = "";
            string[] valueSplit = key.Split("@");

            int ruleIndex = 0;
            int powerUpStatIndex = 0;

            try {
                ruleIndex = valueSplit.Length > 1 ? int.Parse(valueSplit[1]) : 0;
                powerUpStatIndex = valueSplit.Length > 2 ? int.Parse(valueSplit[2]) : 0;
            } catch (Exception) {
                ruleIndex = 0;
                powerUpStatIndex = 0;
            }

            if (type == DescriptionInGameType.PowerUps) {
                try {
                    // Only the shield stat produces text: the current shield, rounded, in the
                    // bonus colour when positive and the panel text colour otherwise.
                    if (itemData.descriptionInGames[ruleIndex].powerUpStatIds[powerUpStatIndex] == PowerUpStatID.ItemStat_CS_Shield) {
                        var shieldInt = Mathf.RoundToInt(characterStatProvider.GetShieldValue());

                        var colorValue = shieldInt > 0 ? tooltipStyleManifest.colorTextStatBonus : tooltipStyleManifest.colorPanelTextStatColor;

                        value = $"<color=#{RGUtility.ColorToHex(colorValue)}>{shieldInt}</color>";
                    } else {
                        var powerupId = itemData.descriptionInGames[ruleIndex].powerUpStatIds[powerUpStatIndex];
                    }
                } catch {
                    Debug.Log($"Can not get descriptionInGames with type {type}");
                }
            } else if (type == DescriptionInGameType.Formula) {
                try {
                    // Returns the resolver's value text directly and lets it fill formula; on an
                    // exception both stay "".
                    return itemData.nativeResolvers[ruleIndex].GetValueDescription(out formula);
                } catch {
                    Debug.Log($"Can not get descriptionInGames with type {type}");
                }
            }else if (type == DescriptionInGameType.DynamicResolver) {
                try {
                    // The resolver's text is used only when IsDescriptionInGame is true;
                    // instancedItem may be null here.
                    DynamicPowerUpResolver resolver = itemData.combinationData.rules[ruleIndex].itemDynamicPowerUps[powerUpStatIndex];

                    if (resolver.IsDescriptionInGame) {
                        value = resolver.GetDescriptionInGame(instancedItem);
                    }
                } catch (Exception) {
                    Debug.Log($"Can not get descriptionInGames with type {type}");
                }
            }


            return value;
        }

        /// <summary>
        /// Collects each run from a "{" through the next "}" inclusive. For example, "Deal {X@1}
        /// dmg" gives ["{X@1}"]. A second "{" inside a key does not restart it, an unclosed key at
        /// the end is dropped, and a stray "}" is added on its own.
        /// </summary>
        private static List<string> GetListKey(string text)
        {
            List<string> keyList = new List<string>();
            bool isContext = false;
            StringBuilder keyContext = new StringBuilder();

            foreach (var value in text)
            {
                if (value == '{')
                {
                    isContext = true;
                }
                else if (value == '}')
                {
                    isContext = false;
                    // The closing brace must be appended here because isContext has just been
                    // cleared, so the append below will not run for it.
                    keyContext.Append(value);
                    keyList.Add(keyContext.ToString());
                    keyContext = new StringBuilder();
                }

                if (isContext)
                {
                    keyContext.Append(value);
                }
            }

            return keyList;
        }

        /// <summary>
        /// The rarity number is one-based: the enum's 0 value prints as "… 1". If the term is
        /// missing, the word part becomes "[ITEM_STRING_TIER]".
        /// </summary>
        public static string GetTierText(ItemRarity itemRarity) {
            string result = $"{GetTermTranslationSafe("Item_String_Tier")} {((int)itemRarity + 1)}";

            return result;
        }
        /// <summary>
        /// Lists strength, magic and dexterity in that order as rounded percents with icons,
        /// skipping zeros, then every additional scale with an "ICON_"+id sprite and its translated
        /// name. For example, strength 0.5, dexterity 0.25 and magic 0 give "50% &lt;sprite
        /// name=ICON_MeleePower&gt;, 25% &lt;sprite name=ICON_ProjectilePower&gt;".
        /// </summary>
        public static string GetIconTieredDamage(TieredDamage tieredDamage) {
            int strength = Mathf.RoundToInt(tieredDamage.strengthScale * 100);
            int dexterity = Mathf.RoundToInt(tieredDamage.dexterityScale * 100);
            int magic = Mathf.RoundToInt(tieredDamage.magicScale * 100);

            bool isStrength = strength != 0;
            bool isDexterity = dexterity != 0;
            bool isMagic = magic != 0;

            var strengthTag = isStrength ? $"{strength}% <sprite name=ICON_MeleePower>" : "";
            var magicTag = isMagic ? $"{magic}% <sprite name=ICON_MagicPower>" : "";
            var dexterityTag = isDexterity ? $"{dexterity}% <sprite name=ICON_ProjectilePower>" : "";

            // Separators go only between non-empty tags, so a lone magic or dexterity tag has no
            // leading comma.
            string result = strengthTag + ((isStrength && isMagic) ? ", " + magicTag : magicTag) + (((isStrength || isMagic) && isDexterity) ? ", " + dexterityTag : dexterityTag);

            if(tieredDamage.additionalScaleList != null && tieredDamage.additionalScaleList.Count > 0) {
                // The comma before the additional scales is added only when at least one base tag
                // was written.
                if (isStrength || isDexterity || isMagic)
                    result += ", ";

                for (int i = 0; i < tieredDamage.additionalScaleList.Count; i++) {
                    AdditionalScaleTieredDamage addition = tieredDamage.additionalScaleList[i];

                    string powerName = "ICON_" + addition.additionalScaleID.ToString();
                    string term = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(addition.additionalScaleID.ToString()));

                    result += $"{Mathf.RoundToInt(addition.additionalScale * 100)}% <sprite name={powerName}> {term}";

                    // No separator follows the last additional scale.
                    if(i != tieredDamage.additionalScaleList.Count - 1)
                        result += ", ";
                }
            }
            

            return result;
        }
    }
}
