/*
 * Turns the hero's current health ratio into a power-up amount whose formula depends on
 * healthCondition, and builds the matching localized tooltip text. Resolve reads Health and
 * MaxHealth from the stat provider and clamps their ratio. In the Default and GreaterOrEqual
 * branches, and at full health in the MaxHealth branch, it asks the provider to solve the dynamic
 * stat, passing the secondary stat id and value in a DynamicPowerup. GetDescription loads the
 * tooltip style manifest for colors and fills translated format strings for the GreaterOrEqual and
 * MaxHealth cases, setting isTranslate when it does. Both methods read only serialized fields and
 * the base-class value, so their call order does not matter.
 */
using NORDEVEX.UI;
using I2.Loc;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/CurrentHealthConverter")]
    public class CurrentHealthConverter : DynamicPowerUpResolver
    {
        /// <summary>
        /// Selects the branch in both Resolve and GetDescription; the MaxHealth branch also depends
        /// on healthCalculationMethod.
        /// </summary>
        public HealthCondition healthCondition;

        /// <summary>
        /// Percent of max health compared against the clamped ratio, so any value above 100 can
        /// never be met.
        /// </summary>
        public float threshold;

        /// <summary>
        /// Flat amount added to the solved dynamic stat at full health, before
        /// bonusMultiplyAtMaxHealth scales the sum.
        /// </summary>
        public float valueAtMaxHealth = 0;

        /// <summary>
        /// The default of 1 leaves the full-health sum unchanged.
        /// </summary>
        public float bonusMultiplyAtMaxHealth = 1;

        public HealthCalculationMethod healthCalculationMethod;

        /// <summary>
        /// Health step in percent, used by the below-full formula and by the tooltip's per-N% text.
        /// </summary>
        public float healthPercentage = 0;

        public DynamicStatID dynamicStatID;

        /// <summary>
        /// Packed with secondaryValue into the DynamicPowerup that SolveDynamicPowerUp receives
        /// wherever the dynamic stat is solved.
        /// </summary>
        public PowerUpStatID secondaryStatID = PowerUpStatID.Undefined;

        public float secondaryValue = 0;

        public string descriptionText;

        public string devNote;

        public bool IsGreaterOrEqualCondition
        {
            get { return healthCondition == HealthCondition.GreaterOrEqual; }
        }

        public bool IsUsingSecondaryStatID
        {
            get { return dynamicStatID == DynamicStatID.UsingSecondaryStatID; }
        }

        public bool IsUsingSecondaryValue
        {
            get { return dynamicStatID == DynamicStatID.UsingSecondaryStatID; }
        }

        public bool IsMaxHealthCondition
        {
            get { return healthCondition == HealthCondition.MaxHealth; }
        }

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            float maxHealth = statProvider.MaxHealth;
            // Ratio is clamped to 0..1, so overheal counts as full health; a zero MaxHealth gives
            // NaN or infinity before clamping.
            float ratio= Mathf.Clamp01(statProvider.Health / maxHealth);

            float result = 0f;
            switch (healthCondition)
            {
                case HealthCondition.Default:
                    // Default scales the solved dynamic stat by value, while GreaterOrEqual below
                    // returns it unscaled.
                    result = value * statProvider.SolveDynamicPowerUp(dynamicStatID, new DynamicPowerup { secondaryStatID = secondaryStatID, secondaryValue = secondaryValue });
                    break;

                case HealthCondition.GreaterOrEqual:
                    // Threshold is in percent, so 50 means the bonus applies at half health or
                    // more.
                    if (ratio >= (threshold / 100f))
                    {
                        // Below the threshold the result stays 0.
                        result = statProvider.SolveDynamicPowerUp(dynamicStatID, new DynamicPowerup { secondaryStatID = secondaryStatID, secondaryValue = secondaryValue });
                    }
                    break;
                case HealthCondition.MaxHealth:
                    if (healthCalculationMethod == HealthCalculationMethod.CurrentHealthPercentage)
                    {
                        float percentage = healthPercentage / 100f;
                        // Only a full-health ratio reaches the flat bonus plus dynamic stat,
                        // scaled by bonusMultiplyAtMaxHealth.
                        if (ratio >= 1f)
                        {
                            // For example, valueAtMaxHealth 5, a solved stat of 3 and a multiplier
                            // of 2 give (5 + 3) * 2 = 16.
                            result = ((valueAtMaxHealth + statProvider.SolveDynamicPowerUp(dynamicStatID, new DynamicPowerup { secondaryStatID = secondaryStatID, secondaryValue = secondaryValue })) * bonusMultiplyAtMaxHealth);
                        }
                        else
                        {
                            // Below full health the bonus scales with health: value 2,
                            // healthPercentage 10, ratio 0.5 gives 2 * 0.5 / 0.1 = 10. A
                            // healthPercentage of 0 divides by zero.
                            result = value * ratio / percentage;
                        }
                    }
                    // Other calculation methods fall through and leave the result at 0.
                    break;
            }


            return result;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var manifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            // With no manifest the method returns an empty string before building any text, even
            // when descriptionText is set.
            if (manifest == null) return "";
            // Default condition keeps the raw descriptionText unless a case below replaces it.
            string result = descriptionText;
            // statKey and colorSuffix are used only in the MaxHealth case.
            string statKey = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerupStatID.ToString()));

            // Zero and negative values take the negative color.
            Color colorSuffix = value > 0f ? manifest.colorTextStatBonus : manifest.colorPanelTextStatValueNegative;

            // Values under 1 are shown as "+1 per N%" instead of a fraction: value 0.25 with
            // healthPercentage 10 shows +1 per 40%.
            bool isSmallThanZero = value < 1f;
            float s_value = isSmallThanZero ? 1 : value;

            switch (healthCondition)
            {
                case HealthCondition.GreaterOrEqual:
                    string format = TranslationUtil.GetTermTranslationSafe("CurrentHealthConverter_GreaterOrEqual");
                    string keyPowerup = I2TermsUtility.GetPowerup(powerUpStatID.ToString());
                    string secondaryKeyPowerup = I2TermsUtility.GetPowerup(secondaryStatID.ToString());
                    // The threshold is inserted as a plain number, and no percent sign is added
                    // here.
                    result = format.Replace("{0}", threshold.ToString());
                    // The primary stat always shows an amount of 1, not value, in the bonus color.
                    result = result.Replace("{1}", "<color=#" + RGUtility.ColorToHex(manifest.colorTextStatBonus) + ">1" + Powerup.GetSuffix(powerUpStatID, false) + " " + TranslationUtil.GetTermTranslationSafe(keyPowerup) + "</color>");
                    // The secondary stat part is left uncolored, unlike the primary stat.
                    result = result.Replace("{2}", "1" + Powerup.GetSuffix(secondaryStatID, false) + " " + TranslationUtil.GetTermTranslationSafe(secondaryKeyPowerup));
                    this.isTranslate = true;
                    break;
                // When healthCalculationMethod is anything other than CurrentHealthPercentage,
                // result stays descriptionText and isTranslate is not set.
                case HealthCondition.MaxHealth:
                    if (healthCalculationMethod == HealthCalculationMethod.CurrentHealthPercentage)
                    {
                        string format_2 = TranslationUtil.GetTermTranslationSafe("CurrentHealthConverter_MaxHealth_CurrentHealthPercentage");
                        // A plus sign is shown only for positive values.
                        string value_1 = $"<color=#{RGUtility.ColorToHex(colorSuffix)}>{((value > 0)? "+" : "")}{s_value}{Powerup.GetSuffix(powerupStatID, false)} {statKey}</color>";
                        result = format_2.Replace("{0}", value_1);
                        result = result.Replace("{1}", (isSmallThanZero ? (healthPercentage/value) : healthPercentage) + "%");
                        this.isTranslate = true;
                    }
                    break;
                // Default does not set isTranslate.
                case HealthCondition.Default:

                    break;
            }
            return result;
        }
    }
}
