/*
 * Extends DynamicStatConverter so that secondaryValue depends on item rarity. Both Resolve
 * overloads and GetDescription look the rarity up in tieredSecondaryValues and write the result
 * into the inherited field before delegating or building text. Resolve takes the rarity from the
 * affected item or the source item, chosen by useAffectedItemTier, while GetDescription receives
 * it as a parameter. Because the result is stored on the shared asset, each entry point sets it
 * immediately before use.
 */
using System.Collections.Generic;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Like DynamicStatConverter, but secondaryValue comes from a per-rarity table before each
    /// resolve.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Resolver/DynamicTieredStatConverter")]
    public class DynamicTieredStatConverter : DynamicStatConverter
    {
        /// <summary>
        /// Per-rarity secondary thresholds, read through InventoryItemData.GetTieredValue.
        /// </summary>
        [SerializeField]
        private List<TieredValue>   tieredSecondaryValues;

        /// <summary>
        /// True reads the rarity from the affected item; false reads it from the source item.
        /// </summary>
        [SerializeField]
        private bool                useAffectedItemTier;

        /// <summary>
        /// Rarities with no table entry yield 0.
        /// </summary>
        protected float LookupTieredSecondaryValue(ItemRarity rarity)
            => InventoryItemData.GetTieredValue(tieredSecondaryValues, rarity, defaultValue: 0f);

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // With no item, the rarity enum's default value is used for the lookup.
            var rarity = useAffectedItemTier ? affectedInstancedItem?.Rarity : sourceInstancedItem?.Rarity;
            // Writes into the shared asset field, so the value stays set until the next call
            // overwrites it.
            this.secondaryValue = LookupTieredSecondaryValue(rarity.GetValueOrDefault());
            return base.Resolve(statProvider, moveProvider, affectedInstancedItem, sourceInstancedItem);
        }

        /// <summary>
        /// Same lookup for the overload without providers, followed by the base two-argument
        /// Resolve.
        /// </summary>
        public override float Resolve(InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            var rarity = useAffectedItemTier ? affectedInstancedItem?.Rarity : sourceInstancedItem?.Rarity;
            this.secondaryValue = LookupTieredSecondaryValue(rarity.GetValueOrDefault());
            return base.Resolve(affectedInstancedItem, sourceInstancedItem);
        }
        
        /// <summary>
        /// Unlike the base override, this one receives the rarity so the tooltip can show the
        /// tier's threshold.
        /// </summary>
        public override string GetDescription (PowerUpStatID powerUpStatID, ItemRarity rarity)
        {
            var tooltipStyle = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyle == null)
            {
                return "";
            }

            // Set before the text is built so the tooltip shows the value for the requested
            // rarity.
            this.secondaryValue = LookupTieredSecondaryValue(rarity);
            // Either provider missing yields an empty string, after secondaryValue has already
            // been set.
            IGameStateProvider       gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            ICharacterStatProvider statProvider      = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            if (gameStateProvider == null || statProvider == null)
            {
                return "";
            }
            string                   value1           = "";
            Color                    statValue        = value > 0 ? tooltipStyle.colorTextStatBonus : tooltipStyle.colorPanelTextStatValueNegative;
            string powerupKey = powerupStatID == PowerUpStatID.Damage && isDamageBase ? "PowerUpStat_DamageBase" : I2TermsUtility.GetPowerup(powerupStatID.ToString());
            string itemKey = itemStatID == ItemStatID.Damage && isDamageBase ? "PowerUpStat_DamageBase" : I2TermsUtility.GetItemStat(itemStatID, false);
            // Unlike the base class, small ratios and Curse get no special wording here.
            if (IsUsingSecondaryStatID)
            {
                value1 = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter");
                StatDisplayMode displayMode = Powerup.GetDisplayMode(powerupStatID);
                string          powerupKey1 = powerupKey;
                string          translatedStatID              = TranslationUtil.GetTermTranslationSafe(powerupKey1);
                string          abilityValue                  = $"<color=#{statValue.ColorToHex()}>{(value > 0 ? "+" : "")}{(displayMode == StatDisplayMode.Multiplied ? value * 100f : value)}</color>";
                string          dynamicState                  = TranslationUtil.GetTermTranslationSafe(IsUsingSecondaryStatID ? I2TermsUtility.GetPowerup(this.secondaryStatID.ToString()) : I2TermsUtility.GetPowerup(this.dynamicStatID.ToString()));
                // Shows the tier's threshold with its suffix, for example a rare tier's 5 with a
                // percent suffix.
                string          dynamicStateValue             = IsUsingSecondaryStatID ? $"<color=#{tooltipStyle.colorTextStatValue.ColorToHex()}>{this.secondaryValue}{Powerup.GetSuffix(this.secondaryStatID)}</color>" : $"<color=#{tooltipStyle.colorTextStatValue.ColorToHex()}>{1}</color>";
                value1 = value1.Replace("{0}", abilityValue + Powerup.GetSuffix(powerupStatID, isDamageBase) + " " + translatedStatID);
                value1 = value1.Replace("{1}", dynamicStateValue + " " + dynamicState);
                isTranslate                   = true;
            }
            else
            {
                // Term key is built from the enum name, as in the base class.
                string temp00        = $"DynamicStatConverter_{dynamicStatID}";
                string valueText           = "";
                string suffix        = "";
                string affectedStat = "";
                value1                   = TranslationUtil.GetTermTranslationSafe(temp00);
                // A power-up stat takes precedence over an item stat; if both are Default, suffix
                // and stat name stay empty.
                if (powerupStatID != PowerUpStatID.Default)
                {
                    suffix  = Powerup.GetSuffix(powerupStatID, isDamageBase);
                    affectedStat = TranslationUtil.GetTermTranslationSafe(powerupKey);
                }
                else if (itemStatID != ItemStatID.Default)
                {
                    suffix  = Powerup.GetSuffix(itemStatID, isDamageBase);
                    affectedStat = TranslationUtil.GetTermTranslationSafe(itemKey);
                }

                float tempValue        = value;
                // Non-percent values below 1 are shown as 1, so 0.2 reads as +1 with the ratio
                // filled in below.
                if (suffix != "%" && value < 1)
                {
                    tempValue = 1f;
                }
                valueText = $"<color=#{statValue.ColorToHex()}>{(value > 0 ? "+" : "")}{tempValue}{suffix}</color> {affectedStat}";

                switch (dynamicStatID)
                {
                    case DynamicStatID.KillCountAsDamage:
                    {
                        
                        isTranslate = true;
                        // Kills needed per point; value 0.1 gives 10.
                        float      temp        = Mathf.RoundToInt(1 / value);
                        string     upperLimitT = "";
                        if (hasUpperLimit)
                        {
                            upperLimitT = "<br>" + TranslationUtil.GetTermTranslationSafe("DynamicStatConverter_KillCount_UpperLimit");
                            // The cap is shown in kills: kills per point times the point cap.
                            upperLimitT = upperLimitT.Replace("{0}", Mathf.RoundToInt(temp * upperLimit).ToString());
                        }
                        valueText = $"<color=#{statValue.ColorToHex()}>1{suffix}</color> {affectedStat}";
                        // Appends a period, then the cap line when there is one.
                        value1    = value1.Replace("{0}", valueText).Replace("{1}", temp.ToString()) + "." + upperLimitT;
                        break;
                    }
                    case DynamicStatID.KnockBackResistAsDamage:
                        isTranslate               = true;
                        // Values above 1 are rounded, so 2.6 shows as +3; smaller values show as 1
                        // against the rounded inverse in {1}.
                        valueText = $"<color=#{statValue.ColorToHex()}>" +
                                                 $"{(value > 0 ? "+" : "")}{(value > 1 ? Mathf.RoundToInt(value) : 1)}" +
                                                 $"{suffix} {affectedStat}</color>";
                        value1 = value1.Replace("{0}", valueText).Replace("{1}", value < 1 ? Mathf.RoundToInt(1 / value).ToString() : "1");
                        break;
                    case DynamicStatID.AccessoriesAsDamage:
                    {
                        isTranslate = true;
                        // Outside a game the live accessory count is unavailable, so a generic
                        // text is shown.
                        if (gameStateProvider.IsGameStarted)
                        {
                            // Colour and text follow the current product of the accessory stat and
                            // value.
                            statValue = statProvider.SolveDynamicStat(dynamicStatID) * value > 0 ? tooltipStyle.colorTextStatBonus : tooltipStyle.colorPanelTextStatValueNegative;
                            value1 =
                                $"<color=#{statValue.ColorToHex()}>{statProvider.SolveDynamicStat(dynamicStatID) * value}{suffix} {affectedStat}</color>";
                        }
                        else
                        {
                            value1 = TranslationUtil.GetTermTranslationSafe("DynamicStatConverter_AccessoryCount_NotInGame");
                            value1 = value1.Replace("{0}", affectedStat + suffix);
                        }

                        break;
                    }
                    default:
                        isTranslate = true;
                        // tempValue differs from value only when it was raised to 1 above; then
                        // {1} shows the rounded inverse, so 0.2 gives 5.
                        value1      = value1.Replace("{0}", valueText).Replace("{1}", tempValue != value ? Mathf.RoundToInt(1 / value).ToString() : "1");
                        break;
                    // Returns early with only the coloured percent, skipping the translated text.
                    case DynamicStatID.HealthRecovery:
                        // Example: value 0.05 shows as 5; the absolute value drops a negative
                        // sign.
                        return $"<color=#{statValue.ColorToHex()}>" +
                               $"{Mathf.Abs(Mathf.RoundToInt(value * 100f))}{suffix}</color>";
                }
            }

            return value1;
        }
    }
}
