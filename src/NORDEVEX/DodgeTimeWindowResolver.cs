/*
 * Grants its full value only for a short time after the character's last recorded dodge. Resolve
 * compares Unity's game time with the provider's DodgeTime. GetDescription formats the item stat
 * amount and the length of the window.
 */
using NORDEVEX.UI;
using I2.Loc;
using System;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/DodgeTimeWindowResolver")]
    public class DodgeTimeWindowResolver : DynamicPowerUpResolver
    {
        /// <summary>
        /// Seconds after the recorded dodge during which the bonus applies. It is also printed as
        /// {1} in the description.
        /// </summary>
        public float dodgeTimeWindow = 2.0f;
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
           // The comparison is strict. With DodgeTime 10 and a 2-second window, the bonus applies
           // while Time.time is below 12 and drops to 0 at exactly 12.
           if(Time.time < statProvider.DodgeTime + dodgeTimeWindow)
            {
                return value;
            }
            return 0;
        }
        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var manifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (manifest == null) return "";
            string result = TranslationUtil.GetTermTranslationSafe("DodgeTimeWindowResolver");
            var colorSuffix = value > 0f ? manifest.colorTextStatBonus : manifest.colorPanelTextStatValueNegative;
            StatDisplayMode mode = Powerup.GetDisplayMode(this.itemStatID);
            string itemStatKey = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(itemStatID, false));
            // In percent mode, values below 1 are multiplied by 100 but not rounded, so 0.15 shows
            // as 15. Only positive values get a '+'.
            string description = $"<color=#{RGUtility.ColorToHex(colorSuffix)}>{ ((value > 0) ? "+" : "") }{((mode == StatDisplayMode.Percent && value < 1) ? (value * 100) : value)}{Powerup.GetSuffix(itemStatID, false)}</color> {itemStatKey}";
            result = result.Replace("{0}", description ?? "").Replace("{1}", dodgeTimeWindow.ToString());
            return result;
        }
    }
}
