/*
 * Converts an amount of one power-up stat into another. Resolve asks the stat provider to evaluate
 * powerUpStatIDToConvert against convertValue, then scales the result by value and convertScale.
 * The float overload applies the same scaling to an amount the caller already has. GetDescription
 * shows value / convertValue as a percentage of the source stat, followed by the scale and the
 * target stat's name.
 */
using NORDEVEX.UI;
using I2.Loc;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/DynamicConvertStatToStat")]
    public class DynamicConvertStatToStat : DynamicPowerUpResolver
    {
        public PowerUpStatID powerUpStatIDToConvert;
        public float convertValue;
        public float convertScale = 1f;
        public string descriptionText;

        /// <summary>
        /// Returns 1 when convertValue is zero, so this property never divides by zero. Otherwise,
        /// value 5 with convertValue 10 gives 0.5.
        /// </summary>
        public float Ratio
        {
            get
            {
                if (convertValue == 0f)
                {
                    return 1.0f;
                }
                else
                {
                    return this.value / convertValue;
                }
            }
        }
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // A temporary DynamicPowerup carries the source stat and convertValue to the provider.
            // For example, a provider result of 20 with value 0.5 and convertScale 1 gives 10.
            return statProvider.SolveDynamicConvertStatToStat(new DynamicPowerup { secondaryStatID = powerUpStatIDToConvert, secondaryValue = convertValue }) * value * convertScale;
        }

        /// <summary>
        /// Skips the provider, so the caller must pass the source amount already resolved.
        /// </summary>
        public float Resolve(float v)
        {
            return v * value * convertScale;
        }
        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var manifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (manifest == null) return "";
            string statKey = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerUpStatIDToConvert.ToString()));
            string anotherStat = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerupStatID.ToString()));

            string result = TranslationUtil.GetTermTranslationSafe("DynamicConvertStatToStat_ConvertAll");

            // Computes the percentage directly instead of through Ratio. Value 5 with convertValue
            // 10 shows as 50% before the source stat's name.
            string formartValue = "<color=#" + RGUtility.ColorToHex(manifest.colorTextStatBonus) + ">" + ((value / convertValue * 100) + "%</color> " + statKey);
            result = result.Replace("{0}", formartValue);
            result = result.Replace("{1}", "<color=#" + RGUtility.ColorToHex(manifest.colorTextStatBonus) + ">" + convertScale + "</color>");
            result = result.Replace("{2}", anotherStat);
            this.isTranslate = true;
            return result;
        }
    }
}
