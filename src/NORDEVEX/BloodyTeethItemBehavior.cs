/*
 * Grants permanent stat powerups when elites are killed, and describes them in a tooltip.
 * OnEliteKilled applies every configured powerup, scaled by how many elites died. Description
 * joins the formatted powerups into the translated template, using TranslationPowerup to colour
 * and sign each one.
 */
using System.Collections.Generic;
using System.Text;
using NORDEVEX;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/BloodyTeethItemBehavior")]
    public class BloodyTeethItemBehavior : ItemBehaviorRoutine
    {
        public List<Powerup> eliteKillBonus;

        /// <summary>
        /// Each bonus value is multiplied by count before it is added, so one call covers a batch
        /// of kills. A value of 2 with count 3 adds 6.
        /// </summary>
        public override void OnEliteKilled(ICharacterStatProvider statProvider, ICharacterActor characterActor,
            InstancedItem instancedItem, int count)
        {
            foreach (var power in eliteKillBonus)
            {
                var newPower = power;
                newPower.value = power.value * count;
                characterActor.AddPermanentPowerUp(newPower);
            }
        }

        public override string Description()
        {
            var tooltipStyle = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyle == null) return "";
            
            string res = "";
            res = TranslationUtil.GetTermTranslationSafe("BEHAVIOR_BloodyTeethItem");
            string time = TranslationUtil.GetTermTranslationSafe("BehaviorRoutine_Stacking");
            StringBuilder formatString = new StringBuilder();

            // The first powerup is written without a separator and the rest with a leading ", ",
            // so the list has no trailing comma. An empty list leaves {0} blank.
            if (eliteKillBonus.Count > 0)
            {
                formatString.Append(TranslationPowerup(eliteKillBonus[0], tooltipStyle) ?? "");
                for (var i = 0; i < eliteKillBonus.Count; i++)
                {
                    if (i == 0) continue;
                    formatString.Append(", " + TranslationPowerup(eliteKillBonus[i], tooltipStyle));
                }
            }

            res = res.Replace("{0}", formatString.ToString()).Replace("{1}", time);
            isTranslate = true;
            return res;
        }

        string TranslationPowerup(Powerup powerup, UITooltipStyleManifest styleManifest)
        {
            var powerName = TranslationUtil.GetTermTranslationSafe(global::I2TermsUtility.GetPowerup(powerup.powerupStatID.ToString()));
            var mode = Powerup.GetDisplayMode(powerup.powerupStatID);
            Color positiveColor = styleManifest.colorTextStatBonus;
            Color negativeColor = styleManifest.colorPanelTextStatValueNegative;
            // Only the Percent and DecimalToPercent display modes get a "%" suffix.
            string tagSuffix = (mode == StatDisplayMode.Percent || mode == StatDisplayMode.DecimalToPercent) ? "%" : "";
            // Positive values get a "+" and the bonus colour. Zero and negative values get no sign
            // and the negative colour, so 5 in percent mode shows as "+5%".
            Color usingColor = powerup.value > 0 ? positiveColor : negativeColor;
            return $"<color=#{(global::RGUtility.ColorToHex(usingColor))}>{(powerup.value > 0 ? "+" : "")}{powerup.value}{tagSuffix}</color> {powerName}";
        }
    }
}
