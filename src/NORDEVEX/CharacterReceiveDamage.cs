/*
 * Item routine asset that grants a timed stat bonus every time the character receives damage, and
 * formats a tooltip showing the signed value and the duration.
 */
using UnityEngine;
using NORDEVEX;
using NORDEVEX.UI;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/CharacterReceiveDamage")]
    public class CharacterReceiveDamage : ItemBehaviorRoutine
    {
        /// <summary>
        /// The stat and amount used both for the bonus in play and for the tooltip text.
        /// </summary>
        public PowerUpStatID powerUpStatID;
        public float value;
        /// <summary>
        /// Passed unchanged as the length of each bonus; e.g. 3 shows in the tooltip as "3s".
        /// </summary>
        public float duration;
        public string description;
        /// <summary>
        /// Reported as continuously updating, unlike the other routines here.
        /// </summary>
        public override bool IsContinuousUpdating => true;
        
        public override void OnReceiveDamage(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem)
        {
            // Each hit adds another timed bonus.
            characterActor.DebuffManager.AddPowerupBonus(new Powerup{ powerupStatID = powerUpStatID, value = value }, duration);
        }

        public override string Description()
        {
            var tooltipStyle = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            // Without the style manifest the raw description field is returned untranslated.
            if (tooltipStyle == null) return description;
            // Zero gets the negative colour and no plus sign, as in CharacterBlockDamage.
            Color usingColor = value > 0 ? tooltipStyle.colorTextStatBonus : tooltipStyle.colorPanelTextStatValueNegative;
            var statStr = TranslationUtil.GetTermTranslationSafe(global::I2TermsUtility.GetPowerup(powerUpStatID.ToString()));
            // True only for percent-suffixed stats; e.g. 0.2 shows as +20%, while 1.5 is not
            // scaled and shows as +1.5%.
            bool removeSuffix = Powerup.GetSuffix(powerUpStatID) == "%";
            isTranslate = true;
            // Same percent scaling as CharacterBlockDamage; the {1} slot shows the duration in
            // seconds.
            return TranslationUtil.GetTermTranslationSafe("BEHAVIOR_CharacterReceiveDamage").Replace("{0}", $"<color=#{(global::RGUtility.ColorToHex(usingColor))}>{(value > 0 ? "+" : "")}{(Mathf.Abs(value) < 1 && removeSuffix ? Mathf.RoundToInt(value * 100) : value)}{Powerup.GetSuffix(powerUpStatID)} {statStr}</color>").Replace("{1}", duration + "s");
        }
    }
}
