/*
 * Resolver that scales with missing health: it returns value for each percent of health lost. Its
 * tooltip describes a bonus per missing-health percent. The inspector flag
 * isDelayModifyCharacterStatDynamic is exposed through the isDelayModifyCharacterStat override.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/MissingHealthConverter")]
    public class MissingHealthConverter : DynamicPowerUpResolver
    {
        public bool isDelayModifyCharacterStatDynamic;
        public override bool isDelayModifyCharacterStat => isDelayModifyCharacterStatDynamic;
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            var maxHealth = statProvider.MaxHealth;
            // A zero maximum would divide by zero, so no bonus is given.
            if (maxHealth == 0)
            {
                return 0;
            }
            // The clamp keeps overheal and negative health inside 0..1. For example, 60 of 100
            // health with value 0.5 gives 0.4 * 100 * 0.5 = 20.
            return (1.0f - Mathf.Clamp01(statProvider.Health / maxHealth)) * 100 * value;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var tooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null)
            {
                return "";
            }

            // Fractional values are inverted for display. Value 0.25 reads as +1 per 4% missing
            // health instead of +0.25 per 1%.
            var changeToOne = value < 1;

            var tempSourceStat = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerupStatID.ToString()));
            Color color = value <= 0 ? tooltipStyleManifest.colorPanelTextStatValueNegative : tooltipStyleManifest.colorTextStatBonus;
            var powerUpAndValueDescription = string.Format("<color=#{0}>{1}{2}{3} {4}</color>", RGUtility.ColorToHex(color), value > 0 ? "+" : "", changeToOne ? 1 : value, Powerup.GetSuffix(powerupStatID), tempSourceStat);

            var currencySuffix = string.Format("<color=#{0}>{1}%</color>", RGUtility.ColorToHex(tooltipStyleManifest.colorTextStatValue), changeToOne ? (object)Mathf.RoundToInt(1/value) : "1");

            var convertDescribe = TranslationUtil.GetTermTranslationSafe("MissingHealth_Converter").Replace("{0}", powerUpAndValueDescription??"").Replace("{1}", currencySuffix);
            isTranslate=true;
            return convertDescribe;
        }
    }
}
