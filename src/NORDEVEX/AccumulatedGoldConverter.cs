/*
 * Turns the character's current gold into a stat bonus. Resolve multiplies gold by the configured
 * value, and GetDescription builds a tooltip saying how much gold yields one point of the stat.
 */
using NORDEVEX.UI;
using I2.Loc;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/AccumulatedGoldConverter")]
    public class AccumulatedGoldConverter : DynamicPowerUpResolver
    {
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // A zero or negative value gives no bonus at all instead of a penalty.
            if (value <= 0) return 0;
            return ((float)statProvider.Gold * value);
        }
        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var manifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (manifest == null) return "";
            string result = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter_Gold");
            string statKey = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerupStatID.ToString()));
            // {0} reads as one point of the stat: "1", the stat's suffix and the translated stat
            // name, wrapped in the bonus color.
            result = result.Replace("{0}", "<color=#" + RGUtility.ColorToHex(manifest.colorTextStatBonus) + ">1" + Powerup.GetSuffix(powerUpStatID, false) + " " + statKey + "</color>");
            // {1} is the gold needed per point. A value of 0.05 gives 1 / 0.05 = 20, rounded to
            // the nearest whole number.
            result = result.Replace("{1}", Mathf.RoundToInt((1 / value)).ToString());
            this.isTranslate = true;
            return result;
        }
    }
}
