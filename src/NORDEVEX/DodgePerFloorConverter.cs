/*
 * Gives a bonus that grows with the number of dodges the character has made on the current floor.
 * Resolve multiplies that count by value. GetDescription renders the per-dodge amount into a
 * translated sentence.
 */
using NORDEVEX.UI;
using I2.Loc;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/DodgePerFloorConverter")]
    public class DodgePerFloorConverter : DynamicPowerUpResolver
    {
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {

            // For example, 3 dodges with value 0.02 give 0.06.
            return statProvider.DodgeCountPerFloor * value;
        }
        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var manifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (manifest == null) return "";

            // Positive values use the bonus color, while zero or negative values use the negative
            // color.
            var colorSuffix = value > 0f ? manifest.colorTextStatBonus : manifest.colorPanelTextStatValueNegative;

            string result = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerUpStatID.ToString()));
            bool s_value = Powerup.GetSuffix(powerUpStatID, false) == "%";
            this.isTranslate = true;
            // For percent stats with a magnitude below 1, the value is multiplied by 100 and
            // rounded, so 0.05 prints as +5%. Other values print as stored. Only positive values
            // get a '+'.
            return TranslationUtil.GetTermTranslationSafe("BEHAVIOR_DodgeIncreasePowerup_InOneFloor").Replace("{0}", $"<color=#{RGUtility.ColorToHex(colorSuffix)}>{((value > 0) ? "+" : "") }{(Mathf.Abs(value) < 1 && s_value ? Mathf.RoundToInt(value*100) : value)}{Powerup.GetSuffix(powerUpStatID, false)} {result}</color>"); 
        }
    }
}
