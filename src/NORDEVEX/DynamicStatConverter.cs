/*
 * Converts a live dynamic stat into a power-up amount. Resolve asks the stat provider for the
 * stat, or, for ValuePowerUpStat, for a dynamic power-up built from secondaryStatID and
 * secondaryValue. It then multiplies the result by value and optionally caps it. GetDescription
 * builds the tooltip from translated templates, choosing wording by whether the secondary stat is
 * used and otherwise by dynamicStatID. It needs the style manifest plus the game-state and stat
 * providers from the shared container, and returns an empty string if any is missing.
 */
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Multiplies a live dynamic stat by value, optionally capped at upperLimit.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Resolver/DynamicStatConverter")]
    public class DynamicStatConverter : DynamicPowerUpResolver
    {
        public DynamicStatID  dynamicStatID;
        public PowerUpStatID  secondaryStatID;
        /// <summary>
        /// Threshold passed along with secondaryStatID; DynamicTieredStatConverter overwrites it
        /// from a rarity table before each use.
        /// </summary>
        public float          secondaryValue;
        /// <summary>
        /// Switches the Damage term to PowerUpStat_DamageBase and is passed to GetSuffix.
        /// </summary>
        public bool           isDamageBase;
        public string         descriptionText;
        public bool           hasUpperLimit;
        /// <summary>
        /// Cap in output units, applied after multiplying by value; for KillCountAsDamage it is
        /// also shown converted to kills.
        /// </summary>
        public float          upperLimit;

        #region    ///<Properties>

        /// <summary>
        /// Only ValuePowerUpStat routes through the secondary stat and its threshold value.
        /// </summary>
        public bool IsUsingSecondaryStatID => dynamicStatID == DynamicStatID.ValuePowerUpStat;
        #endregion ///</Properties>

        /// <summary>
        /// Example: a stat of 40 with value 0.1 and a cap of 3 gives 4, which is clamped to 3.
        /// </summary>
        public override float Resolve (ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)  
        {
            float dynamicValue = 0;
            if (IsUsingSecondaryStatID)
            {
                // A new DynamicPowerup carrying the secondary stat and threshold is built on each
                // call.
                dynamicValue = statProvider.SolveDynamicPowerUp(dynamicStatID,
                    new DynamicPowerup
                    {
                        secondaryStatID = secondaryStatID,
                        secondaryValue  = secondaryValue
                    });
            }
            else
            {
                dynamicValue = statProvider.SolveDynamicStat(dynamicStatID);
            }

            float finalValue = dynamicValue * value;

            // The cap only bounds from above; negative results pass through unchanged.
            if (hasUpperLimit)
            {
                finalValue = Mathf.Min(finalValue, upperLimit);
            }
            return finalValue;
        }

        public override string GetDescription (PowerUpStatID powerUpStatID)
        {
            var tooltipStyle = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyle == null)
            {
                return "";
            }
            // Resolved here so GetDescription can be called outside Resolve; either one missing
            // yields an empty string.
            IGameStateProvider       gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            ICharacterStatProvider statProvider      = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            if (gameStateProvider == null || statProvider == null)
            {
                return "";
            }
            // Holds the template first and the finished text at the end.
            string                   value1           = "";
            Color                    statValue        = value > 0 ? tooltipStyle.colorTextStatBonus : tooltipStyle.colorPanelTextStatValueNegative;
            // Base-damage wording replaces the normal Damage term when isDamageBase is set; the
            // item key below does the same.
            string powerupKey = powerupStatID == PowerUpStatID.Damage && isDamageBase ? "PowerUpStat_DamageBase" : I2TermsUtility.GetPowerup(powerupStatID.ToString());
            string itemKey = itemStatID == ItemStatID.Damage && isDamageBase ? "PowerUpStat_DamageBase" : I2TermsUtility.GetItemStat(itemStatID, false);
            if (IsUsingSecondaryStatID)
            {
                value1 = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter");
                StatDisplayMode displayMode = Powerup.GetDisplayMode(powerupStatID);
                string          powerupKey1 = powerupKey;
                string          translatedStatID              = TranslationUtil.GetTermTranslationSafe(powerupKey1);
                string          abilityValue                  = $"<color=#{statValue.ColorToHex()}>{(value > 0 ? "+" : "")}{(displayMode == StatDisplayMode.Multiplied ? value * 100f : value)}</color>";
                string          dynamicState                  = TranslationUtil.GetTermTranslationSafe(IsUsingSecondaryStatID ? I2TermsUtility.GetPowerup(this.secondaryStatID.ToString()) : I2TermsUtility.GetPowerup(this.dynamicStatID.ToString()));
                string          dynamicStateValue             = IsUsingSecondaryStatID ? $"<color=#{tooltipStyle.colorTextStatValue.ColorToHex()}>{this.secondaryValue}{Powerup.GetSuffix(this.secondaryStatID)}</color>" : $"<color=#{tooltipStyle.colorTextStatValue.ColorToHex()}>{1}</color>";
                // Small ratios are shown as one point per N instead; example value 0.25 with
                // secondaryValue 2 shows +1 per 8.
                if (powerupStatID != PowerUpStatID.LifeSteal && value > 0 && value <= 0.5f)
                {
                    float oneValue    = 1f;
                    // Rounding means 0.3 is shown as one per 3 rather than 3.33.
                    float perValue    = Mathf.RoundToInt(1 / value);
                    abilityValue      = $"<color=#{statValue.ColorToHex()}>{(oneValue > 0 ? "+" : "")}{(displayMode == StatDisplayMode.Multiplied ? oneValue * 100f : oneValue)}</color>";
                    dynamicStateValue = IsUsingSecondaryStatID ? $"<color=#{tooltipStyle.colorTextStatValue.ColorToHex()}>{perValue * this.secondaryValue}{Powerup.GetSuffix(this.secondaryStatID)}</color>" : $"<color=#{tooltipStyle.colorTextStatValue.ColorToHex()}>{perValue}</color>";
                }
                // {0} gets the bonus with suffix and stat name, and {1} gets the threshold with
                // the secondary stat name.
                value1 = value1.Replace("{0}", abilityValue + Powerup.GetSuffix(powerupStatID, isDamageBase) + " " + translatedStatID);
                value1 = value1.Replace("{1}", dynamicStateValue + " " + dynamicState);
                // Curse replaces the whole converter text built above with its own term.
                if (powerupStatID == PowerUpStatID.Curse)
                {
                    value1 = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter_CurseStatus");
                    // Values below 1 are shown as 1 per rounded secondaryValue / value; for
                    // example, value 0.5 with secondaryValue 10 shows 1 per 20. Values of 1 or
                    // more show value against the raw secondaryValue, and none of this text is
                    // coloured.
                    bool isFraction   = value < 1;
                    dynamicStateValue = IsUsingSecondaryStatID ? $"{(isFraction ? Mathf.RoundToInt(this.secondaryValue / value) : this.secondaryValue)}{Powerup.GetSuffix(this.secondaryStatID)}" : "1";
                    value1 = value1.Replace("{0}", $"{(isFraction ? 1f : value)}").Replace("{1}", dynamicStateValue + " " + dynamicState);
                }
                isTranslate                   = true;
            }
            else
            {
                // Term key is built from the enum name, for example
                // DynamicStatConverter_KillCountAsDamage.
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
                // Non-percent stats below 1 are shown as 1, matching the "1 per N" wording.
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
                        // Kills needed per point; value 0.1 gives 10. A value of zero yields an
                        // undefined count here.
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
                        // Values above 1 are rounded, so 2.6 shows as +3. Values up to 1 show as
                        // 1, and {1} gives the kills-style ratio, so 0.25 reads as 1 per 4.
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
                            // Shows the current product, for example 3 accessories at value 0.5
                            // shows 1.5; the colour follows the product's sign.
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
