/*
 * Fills an info panel for one character. A locked character shows its unlock-condition progress
 * text or "???". An unlocked one shows its class name, tinted by the best difficulty it has
 * passed, and one line per perk. Each perk line comes from a translated template whose {0}, {1}
 * and {2} placeholders are replaced with rich-text color fragments from FormatLine and FormatTier.
 * AddPerkLine instantiates each finished line under the content container, after the old children
 * have been cleared. UpdateData activates the panel and can reposition it one frame later, once
 * layout has sized it. Hide either deactivates the panel at once or fades it out and then restores
 * alpha.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.Collector;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UICharacterInfoPanel : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] protected Transform contentTransform;
        [SerializeField] protected TextMeshProUGUI textTitle;
        [SerializeField] protected GameObject descriptionLinePrefab;
        [SerializeField] protected UITooltipStyleManifest styleManifest;
        [SerializeField] private Color customColorLine;
        [SerializeField] private ColorSchemeCollection colorScheme;
        [SerializeField] private DifficultyManifest _difficultyManifest;
        [SerializeField] private CharacterStatScalingConfig statScalingConfig;
        /// <summary>
        /// Anchored position that SetupPosition applies before checking whether the panel overflows
        /// its parent.
        /// </summary>
        [SerializeField] private Vector2 positionShow = new Vector2(335.2f, -420.76f);
        /// <summary>
        /// Extra margin added on top of the overflow amount when SetupPosition pushes the panel
        /// upward.
        /// </summary>
        [SerializeField] private float heightOffset = 20.0f;
        
        [Header("Tween Config")]
        [SerializeField] private float disappearDuration = 0.2f;
        [SerializeField] private Ease disappearEase = Ease.OutQuad;
        

        /// <summary>
        /// Difficulty entries from the manifest's first level only, used by GetColor. It stays an
        /// empty list when the manifest has no levels.
        /// </summary>
        private List<DifficultyModifierData> difficulties = new List<DifficultyModifierData>();
        private IGameStateProvider _gameStateProvider;
        /// <summary>
        /// Resolves from the shared container on first access if Awake has not already set the
        /// field.
        /// </summary>
        public IGameStateProvider GameStateProvider
        {
            get
            {
                if (_gameStateProvider == null)
                {
                    _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
                }

                return _gameStateProvider;
            }
        }

        private RectTransform _rectTransform;
        
        protected virtual void Awake()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _rectTransform = GetComponent<RectTransform>();
            // Falls back to the Resources copy when no manifest was assigned in the inspector.
            if (_difficultyManifest == null)
            {
                _difficultyManifest = Resources.Load<DifficultyManifest>("Manifests/DifficultyManifest");
            }
            
            // With no levels, difficulties stays empty and GetColor always returns the default
            // color.
            if (_difficultyManifest.levels.Count > 0)
            {
                difficulties = _difficultyManifest.levels[0].difficulties;
            }
        }

        /// <summary>
        /// Rebuilds all content lines on every call. isSetPosition starts SetupPosition after the
        /// panel has been activated.
        /// </summary>
        public void UpdateData(CharacterData characterData, bool isUnlocked, bool isSetPosition = false)
        {
            if (!isUnlocked)
            {
                // Unlock conditions are looked up by the CharacterData itself, not by its ID.
                var conditionFromCharId = CollectorManager.Instance.ManagedunlockDict.TryGetValue(characterData, out ConditionData conditionData);
                
                // set title
                var title = conditionFromCharId
                            ? TranslationUtil.GetTermTranslationSafe("UI_Character_Info_Unlock_Condition")
                            : "???";
                textTitle.text = title;
                
                // Clear vertical layout group before update new data
                RGUtility.ClearChildren(contentTransform);
                
                // When the character has no condition, the title is "???" and no lines are added.
                // When the prerequisite is unmet, the title falls back to "???" as well.
                if (conditionFromCharId)
                {
                    var conditionMet = CollectorManager.Instance.CheckPrerequisiteUnlockCondition(conditionData);
                        
                    if (conditionMet)
                    {
                        // Only the progress description is shown, as an unlock-condition line that
                        // AddPerkLine colors with customColorLine.
                        UIInforQuest.Resolve(conditionData.condition, out _, out var progressQuestDescription);
                        AddPerkLine(progressQuestDescription, "", false, false,  true, false, null);
                    }
                    else
                    {
                        textTitle.text = "???";
                    }
                }
            }
            else
            {
                // Header
                var charClassText = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterClass(characterData.characterID.ToString()));
                textTitle.text = charClassText;
                // Title color depends on the difficulty records in DataManager; see GetColor.
                textTitle.color = GetColor(characterData.characterID);
                // Cleared here as well as in the locked branch, so repeated calls never stack
                // lines.
                RGUtility.ClearChildren(contentTransform);
                foreach (var characterPerk in characterData.perks)
                {
                    var powerUpNameKey = I2TermsUtility.GetPowerup(characterPerk.powerupStatID.ToString());
                    var powerUpStatName = TranslationUtil.GetTermTranslationSafe(powerUpNameKey);
                    // Hex color picked by the sign of the perk value; only the weapon-kill branch
                    // below uses it.
                    var textColorPositive ="#" + RGUtility.ColorToHex(characterPerk.value > 0 ? styleManifest.colorPanelTextStatValue : styleManifest.colorPanelTextStatValueNegative);
                    // Flat power-ups print the value plus a static suffix in the value slot; for
                    // example, value 5 gives "+5". IsUseReverseColor swaps the positive and
                    // negative colors for the stats it flags.
                    if (characterPerk.perkType == CharacterPerk.PerkType.PowerUp
                        || characterPerk.perkType == CharacterPerk.PerkType.PowerUpRandom)
                    {
                        var suffix = Powerup.GetPowerUpStaticSuffix(characterPerk.powerupStatID);
                        AddPerkLine(powerUpStatName, characterPerk.value + suffix, characterPerk.value > 0, true, false, false, null, Powerup.IsUseReverseColor(characterPerk.powerupStatID));
                    } 
                    else if (characterPerk.perkType == CharacterPerk.PerkType.PowerUpPercentage 
                        || characterPerk.perkType == CharacterPerk.PerkType.PowerUpRandomPercentage)
                    {
                        var suffix = Powerup.GetSuffix(characterPerk.powerupStatID);
                        
                        var descriptionKey = "";
                        // Picks the description template; the category variant also depends on
                        // notContainWeaponCategory.
                        switch (characterPerk.dynamicStatID)
                        {
                            case DynamicStatID.PowerUpDynamicItemCountByCategory:
                                descriptionKey = I2TermsUtility.GetCharacterPerkPowerUpDynamicItemCountByCategory(characterPerk.dynamicStatID.ToString(), characterPerk.notContainWeaponCategory);
                                break;
                            default:
                                descriptionKey = I2TermsUtility.GetCharacterPerkPowerUpDynamic(characterPerk.dynamicStatID.ToString());
                                break;
                        }
                        
                        var descriptionText = TranslationUtil.GetTermTranslationSafe(descriptionKey);
                        // Colored stat fragment; for example, value 10 with suffix "%" gives "+10%
                        // <stat name>" in the positive color.
                        var blStatText = FormatLine($"{characterPerk.value}{suffix} {powerUpStatName}", characterPerk.value > 0, true);
                        // Default fill of the template with the stat fragment and the colored tier
                        // text. The branches below replace tempDescription entirely for specific
                        // dynamic stats.
                        var tempDescription = descriptionText.Replace("{0}", blStatText).Replace("{1}", FormatTier(characterPerk.rarityValue));
                        // Converter perks use their own template: {0} is the stat fragment, and
                        // {1} is secondaryValue with no decimals followed by the secondary stat
                        // name.
                        if (characterPerk.dynamicStatID == DynamicStatID.PowerUpDynamicConverter)
                        {
                            var perkTemplate = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter");
                            var blScale = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(characterPerk.secondaryStatID.ToString()));
                            tempDescription = perkTemplate.Replace("{0}", blStatText).Replace("{1}", characterPerk.secondaryValue.ToString("F0") + " " + blScale);

                            // This stat uses a larger template with the raw, uncolored value in
                            // {0}.
                            if (characterPerk.powerupStatID == PowerUpStatID.JUICE_CONVERTER_CONVERT)
                            {
                                tempDescription = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter_Bigger").Replace("{0}", characterPerk.value.ToString() ?? "").Replace("{1}", characterPerk.secondaryValue.ToString("F0") + " " + blScale);
                            }
                        }
                        else if (characterPerk.dynamicStatID == DynamicStatID.PowerUpDynamicLuckyStat)
                        {
                            // Always shows "+1" of the stat; {1} is the rounded reciprocal of the
                            // value, so 0.25 becomes 4.
                            tempDescription = TranslationUtil.GetTermTranslationSafe(descriptionKey).Replace("{0}", FormatLine($"1{suffix} {powerUpStatName}", true, true) ?? "").Replace("{1}", $"{(int)Math.Round(1 / characterPerk.value)}");
                        }
                        else if (characterPerk.dynamicStatID == DynamicStatID.PowerUpDynamicItemCountByCategory)
                        {
                            // {1} is the translated item tag of weaponCategory, built with
                            // notContainWeaponCategory, when a category is assigned.
                            tempDescription = TranslationUtil.GetTermTranslationSafe(descriptionKey).Replace("{0}", blStatText ?? "").Replace("{1}", TranslationUtil.GetTermTranslationSafe(characterPerk.weaponCategory ? I2TermsUtility.GetItemTag(characterPerk.weaponCategory._id, characterPerk.notContainWeaponCategory) : ""));
                        }
                        else if (characterPerk.dynamicStatID == DynamicStatID.PowerUpDynamicPerEliteKill)
                        {
                            // Shows kills per step as the rounded reciprocal, so 0.2 becomes 5; a
                            // non-positive value shows 0.
                            tempDescription = TranslationUtil.GetTermTranslationSafe(descriptionKey).Replace("{0}", (characterPerk.value > 0 ? Mathf.RoundToInt(1f / characterPerk.value) : 0).ToString());
                        }
                        else if (characterPerk.dynamicStatID == DynamicStatID.PowerUpDynamicWeaponKill)
                        {
                            var perkTemplate = TranslationUtil.GetTermTranslationSafe(descriptionKey);
                            // A fractional value such as 0.25 reads as an increment of "1" with
                            // cap "4". A whole value such as 2 reads as increment "2" with cap
                            // "1". A value of -0.5 gives increment "-1" and cap "2".
                            var isFractional = Mathf.Abs(characterPerk.value) < 1f;
                            var isNegative = characterPerk.value < 0;
                            suffix = Powerup.GetSuffix(characterPerk.powerupStatID);
                            var increment = isFractional ? (isNegative ? "-1" : "1") : $"{characterPerk.value}";
                            var cap = isFractional ? Mathf.RoundToInt(1f / Mathf.Abs(characterPerk.value)).ToString() : "1";
                            
                            
                            // Adds "+" only for positive values; negative values carry their minus
                            // sign inside increment.
                            tempDescription = perkTemplate.Replace("{0}", "<color=" + textColorPositive + ">" + (characterPerk.value > 0 ? "+" : "") + " " + increment + suffix + " " + powerUpStatName + "</color>").Replace("{1}", cap);
                        }

                        AddPerkLine(tempDescription, "", false, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.PowerUpWeapon)
                    {
                        // {0} is the colored weapon-stat change and {1} is the translated tag of
                        // weaponCategory.
                        var template = TranslationUtil.GetTermTranslationSafe("Character_PowerUpWeapon_WeaponStat_ItemTag_Perk");
                        var blStat = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(characterPerk.weaponStatID));
                        var blItemTag = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemTag(characterPerk.weaponCategory._id));
                        var blStatPercent = FormatLine($"{characterPerk.value}{Powerup.GetSuffix(characterPerk.weaponStatID)} {blStat}", characterPerk.value > 0, true);
                        
                        template = template.Replace("{0}", blStatPercent ?? "");
                        template = template.Replace("{1}", blItemTag);
                        AddPerkLine(template, "", false, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.ForbidWeaponCategory)
                    {
                        // Without exceptCategories, one forbidden category is named. With it, the
                        // allowed categories are listed, joined by ", " with no trailing
                        // separator.
                        if (!characterPerk.exceptCategories)
                        {
                            var template = TranslationUtil.GetTermTranslationSafe("Character_ForbidWeapon_WeaponCategory_Perk");
                            var blWeaponCategory = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemTag(characterPerk.forbidWeaponCategory._id.ToString()));
                            template = template.Replace("{0}", blWeaponCategory);
                            AddPerkLine(template,"", false, false);
                        }
                        else
                        {
                            var template = TranslationUtil.GetTermTranslationSafe("Character_ForbidWeapon_CanOnlyUseWeapon_Perk");
                            var itemTagText = "";
                            for (int i = 0; i < characterPerk.categories.Count(); i++)
                            {
                                var text = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemTag(characterPerk.categories[i]._id.ToString()));
                                itemTagText += text + (i != characterPerk.categories.Count() - 1 ? ", " : "");
                            }
                            template = template.Replace("{0}", itemTagText);
                            AddPerkLine(template,"", false, false);
                        }
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.ForbidBuff)
                    {
                        // Template chosen by sign ("More" or "Less"). Magnitudes above 1 are
                        // printed as they are, and fractions are scaled to percent: -0.3 gives
                        // "30", 25 gives "25", and exactly 1 gives "100".
                        var template = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterPerkStatModicationEffectiveness(characterPerk.value > 0 ? "More" : "Less"));
                        template = template.Replace("{0}", powerUpStatName);
                        template = template.Replace("{1}", (Mathf.Abs(characterPerk.value) > 1 ? Mathf.Abs(characterPerk.value) : Mathf.Abs(characterPerk.value) * 100).ToString("F0"));
                        AddPerkLine(template,"", false, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.ForbidAllBuff)
                    {
                        var template = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterPerk(characterPerk.perkType.ToString()));
                        AddPerkLine(template,"", false, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.ChanceToHealPerKillAlways)
                    {
                        // Text comes from the perk's resolver for this stat rather than from a
                        // term.
                        var template = characterPerk.resolver.GetDescription(characterPerk.powerupStatID);
                        AddPerkLine(template,"", false, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.ChanceToHealPerKillOnCrit)
                    {
                        var template = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterPerk(characterPerk.perkType.ToString()));
                        AddPerkLine(template,"", false, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.FixedHealOnCrit)
                    {
                        var template = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterPerk(characterPerk.perkType.ToString()));
                        // {0} is always "+1" and {1} is the value with no decimals.
                        template = template.Replace("{0}", "+1").Replace("{1}", characterPerk.value.ToString("F0"));
                        AddPerkLine(template,"", false, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.HealChanceAfterDash)
                    {
                        var template = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterPerk(characterPerk.perkType.ToString()));
                        // The fraction is shown as a percent in the value slot; for example, 0.15
                        // becomes "15%".
                        AddPerkLine(template,$"{characterPerk.value * 100:F0}%" , false, true);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.Dynamic)
                    {
                        // Dynamic perks only add a line when their resolver is a
                        // DynamicConvertStatToStat; any other resolver adds nothing.
                        if (characterPerk.resolver is DynamicConvertStatToStat)
                        {
                            var dc = characterPerk.resolver.GetDescription(0);
                            AddPerkLine(dc, "", false, false);
                        }
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.FractionGoldToHp)
                    {
                        var template = TranslationUtil.GetTermTranslationSafe("Character_FractionGoldToHp_Perk");
                        AddPerkLine(template,"", false, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.PayHpToBuyAnItem)
                    {
                        var template = TranslationUtil.GetTermTranslationSafe("Character_PayHpToBuyItem_Perk");
                        AddPerkLine(template,"", false, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.AddExtraStartingItem)
                    {
                        // The item name is translated with the item ID string as fallback. If the
                        // manifest lacks the item, the raw ID is shown.
                        var itemData = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest").GetItem(characterPerk.itemID);
                        var iconKeyText = characterPerk.itemID.ToString();
                        if (itemData != null)
                        {
                            iconKeyText = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetTermItemName(itemData), characterPerk.itemID.ToString());
                        }
                            
                        var template = TranslationUtil.GetTermTranslationSafe("Character_ExtraStartingItem_Perk");
                        template = template.Replace("{0}", iconKeyText);
                        AddPerkLine(template,"", true, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.ForbidStat)
                    {
                        var template = TranslationUtil.GetTermTranslationSafe("Character_ForbidStat_Perk");
                        var forbidStatName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterPerkForbidStat(characterPerk.powerupStatID));
                        template = template.Replace("{0}", forbidStatName);
                        AddPerkLine(template,"", true, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.AOEAttack)
                    {
                        // Damage and attack speed are read at TIER_4 from the weapon data. If the
                        // item is missing or not a weapon, both placeholders become empty.
                        var itemData = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest").GetItem(characterPerk.itemID);
                        string damage = "";
                        string attackSpeed = "";
                        if (itemData != null)
                        {
                            var iwd = itemData as InventoryWeaponData;
                            if (iwd != null)
                            {
                                damage = TranslationUtil.GetIconTieredDamage(InventoryItemData.GetTieredDamage(iwd.damage, ItemRarity.TIER_4, 0f));
                                attackSpeed = InventoryItemData.GetTieredValue(iwd.attackSpeed, ItemRarity.TIER_4, 1f) + "s";
                            }    
                        }
                        var template = TranslationUtil.GetTermTranslationSafe("Character_AOEFromShield_Perk");
                        var color = styleManifest.colorTermGame;
                        // Replaces every {TERMS_<name>} placeholder that the template contains
                        // with the translated term, colored with colorTermGame.
                        foreach (DescriptionTerms dt in Enum.GetValues(typeof(DescriptionTerms)))
                        {
                            string keyCheck = "{TERMS_" + dt.ToString() + "}";
                            if (template.Contains(keyCheck))
                            {
                                string termValue = "<color=#" + RGUtility.ColorToHex(color) + ">" + TranslationUtil.GetTermTranslationSafe("TERMS_" + dt.ToString()) + "</color>";
                                template = template.Replace(keyCheck, termValue);
                            }
                        }
                        template = template.Replace("{0}", damage);
                        template = template.Replace("{1}", attackSpeed);
                        AddPerkLine(template, "", true, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.UseSameAttackSpeedToSlowestWeapon)
                    {
                        var template = TranslationUtil.GetTermTranslationSafe("Character_AllWeaponUseAttackSpeedOfTheSlowestWeapon_Perk");
                        AddPerkLine(template, "", false, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.WeaponCategoryGainBonusPowerUpPerKill)
                    {
                        var template = TranslationUtil.GetTermTranslationSafe("Character_WeaponCategoryGainBonusPowerUpPerKill_Perk");
                        var blStat = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(characterPerk.weaponStatID, true));
                        // Kills per bonus, the reciprocal of value; for example, 0.5 gives 2.
                        var bonusPowerUp = 1 / characterPerk.value;
                        string itemTag = "";
                        for (int i = 0; i < characterPerk.categories.Count(); i++)
                        {
                            var text = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemTag(characterPerk.categories[i]._id.ToString()));
                            itemTag += text + (i != characterPerk.categories.Count() - 1 ? ", " : "");
                        }
                        // Always shows "+1" of the weapon stat; {0} is the comma-joined category
                        // list.
                        var blWeaponStatCombine = FormatLine($"+1{Powerup.GetSuffix(characterPerk.weaponStatID, true)} {blStat}", isPositivePerk: true, formatNumber: true);
                        template = template
                                    .Replace("{0}", itemTag)
                                    .Replace("{1}", blWeaponStatCombine)
                                    .Replace("{2}", bonusPowerUp.ToString());
                        
                        AddPerkLine(template, "", false, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.OverhealBehavior)
                    {
                        // The fraction is printed as a whole percent; for example, 0.5 becomes
                        // "50".
                        var template = TranslationUtil.GetTermTranslationSafe("Character_OverhealBehavior_Perk")
                                        .Replace("{0}", (characterPerk.value * 100).ToString("F0"));
                        AddPerkLine(template,"", false, false);
                    }
                    else if (characterPerk.perkType == CharacterPerk.PerkType.AOEFeastStatus)
                    {
                        // Uses one decimal when the ratio is under 1 percent, so 0.005 gives
                        // "0.5"; otherwise none, so 0.2 gives "20". The Approximately check keeps
                        // a value of about 0.01 on "F0".
                        var scalingFeastUI = statScalingConfig.feastData.ratioDamageTaken < 0.01f && !Mathf.Approximately(statScalingConfig.feastData.ratioDamageTaken, 0.01f) ? "F1" : "F0";

                        var feastKeyInTerm = $"<color=#" + RGUtility.ColorToHex(styleManifest.colorTermGame)  + ">" +
                                              TranslationUtil.GetTermTranslationSafe("TERMS_FeastArea")
                                              + "</color>";
                        var template = TranslationUtil.GetTermTranslationSafe("Character_AOEFeastStatus_Perk")
                                        .Replace("{1}", (statScalingConfig.feastData.ratioDamageTaken * 100).ToString(scalingFeastUI))
                                        .Replace("{0}", feastKeyInTerm);
                        AddPerkLine(template,"", false, false);
                    }
                }
            }
            // Activated before the coroutine starts, because Unity cannot start a coroutine on an
            // inactive GameObject.
            gameObject.SetActive(true);
            if (isSetPosition)
            {
                StartCoroutine(SetupPosition());
            }
        }

        /// <summary>
        /// Waits one frame so the layout has updated sizeDelta. It then shifts the panel up by the
        /// overflow plus heightOffset. Example: with parent height 1000 (half is 500), y = -420.76
        /// and panel height 300, the distance is 720.76, which exceeds 500. The new y is then
        /// -420.76 + 720.76 - 500 + 20 = -180.
        /// </summary>
        IEnumerator SetupPosition()
        {
            yield return null;
            var parentHeight = transform.parent.GetComponent<RectTransform>().rect.height / 2;
            _rectTransform.anchoredPosition = positionShow;
            if (Mathf.Abs(_rectTransform.anchoredPosition.y - _rectTransform.sizeDelta.y)  > parentHeight)
            {
                _rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, _rectTransform.anchoredPosition.y + Mathf.Abs(_rectTransform.anchoredPosition.y - _rectTransform.sizeDelta.y) - parentHeight + heightOffset);
            }
        }

        /// <summary>
        /// newTransform overrides the default parent. With formatNumber, the value gets a "+" or
        /// "-" prefix that matches isPositivePerk unless it already starts with one.
        /// isUnlockCondition wins over isModifier. Otherwise the line reads "value name", each part
        /// in its own color.
        /// </summary>
        protected void AddPerkLine(string text, string value, bool isPositivePerk, bool formatNumber, bool isUnlockCondition = false, bool isModifier = false, Transform newTransform = null, bool isUseReverseColor = false)
        {
            var line = Instantiate(descriptionLinePrefab, newTransform ? newTransform : contentTransform).GetComponentInChildren<TextMeshProUGUI>();
            string statValue = "";
            // Reverse color swaps the positive and negative colors without changing the sign
            // prefix.
            if (!isUseReverseColor)
            {
                statValue = "#" + RGUtility.ColorToHex(isPositivePerk ? styleManifest.colorPanelTextStatValue : styleManifest.colorPanelTextStatValueNegative);
            }
            else
            {
                statValue = "#" + RGUtility.ColorToHex(isPositivePerk ? styleManifest.colorPanelTextStatValueNegative : styleManifest.colorPanelTextStatValue);
            }

            var statName = "#" + RGUtility.ColorToHex(styleManifest.colorPanelTextStatColor);
            if (formatNumber)
            {
                if (isPositivePerk && !value.StartsWith("+"))
                {
                    value = "+" + value;
                }
                if (!isPositivePerk && !value.StartsWith("-"))
                {
                    value = "-" + value;
                }
            }
            if (isUnlockCondition)
            {
                line.color = customColorLine;
                line.text = $"{text}";
            }
            else if (isModifier)
                line.text = $"<color={statName}>{text}:</color> <color={statValue}>{value} ";
            else
                line.text = $"<color={statValue}>{value} <color={statName}>{text}";
        }

        /// <summary>
        /// Adds a "+" for positive values only, leaving negative values with their own sign. Closes
        /// the color tag so the result can be embedded inside a template.
        /// </summary>
        private string FormatLine(string value, bool isPositivePerk, bool formatNumber)
        {
            string statValue = "#" + RGUtility.ColorToHex(isPositivePerk ? styleManifest.colorPanelTextStatValue : styleManifest.colorPanelTextStatValueNegative);
            if (formatNumber)
            {
                if (isPositivePerk && !value.StartsWith("+"))
                {
                    value = "+" + value;
                }
            }
            return $"<color={statValue}>{value}</color>";
        }

        /// <summary>
        /// Tier text is left uncolored when the color scheme has no entry for that rarity.
        /// </summary>
        private string FormatTier(ItemRarity rarity)
        {
            var tierText = TranslationUtil.GetTierText(rarity);
            var tColor = colorScheme.textSchemes.colors.Find((x) => x.tier == rarity);
            if (tColor != null)
            {
                var colorValue = "#" + RGUtility.ColorToHex(tColor.colorPrimary);
                tierText = $"<color={colorValue}>{tierText}</color>";
            }
            return tierText;
        }

        public void Hide(bool animated)
        {
            if (!animated)
            {
                gameObject.SetActive(false);
                return;
            }

            // Alpha is restored after deactivating so that the next activation is visible without
            // a fade-in.
            canvasGroup.DOFade(0, disappearDuration).SetEase(disappearEase).OnComplete(()=>
            {
                gameObject.SetActive(false);
                canvasGroup.alpha = 1;
            });
        }

        /// <summary>
        /// Starts from the default stat color. If the character has a difficulty record, it takes
        /// the difficulty before the highest one reached (EASY stays EASY), caps it at the config
        /// maximum, and uses the matching entry's color.
        /// </summary>
        public Color GetColor(CharacterID characterID)
        {
            var result = styleManifest.colorTextStatValue;
            var maxDiff = GameStateProvider.GameConfig.maxDifficulty;
            if (DataManager.Instance.TryGetDifficultyCharacterData(characterID, out var dcd))
            {
                if (difficulties.Count > 0)
                {
                    var diffPassed = dcd.maxDifficulty == DifficultyID.EASY ? DifficultyID.EASY : dcd.maxDifficulty - 1;
                    DifficultyModifierData diffData = null;

                    // Caps the passed difficulty at the configured maximum so the lookup stays
                    // within configured entries.
                    if (diffPassed > maxDiff)
                    {
                        diffData = difficulties.Find((x) => x.difficultyID == maxDiff);
                    }
                    else
                    {
                        diffData = difficulties.Find((x) => x.difficultyID == diffPassed);
                    }

                    // When no entry matches, the default color is kept.
                    if (diffData)
                        result = diffData.color;
                }
            }
            return result;
        }
    }
}
