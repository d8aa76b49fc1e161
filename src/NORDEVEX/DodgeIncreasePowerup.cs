/*
 * Grants a temporary power-up each time the hero dodges, only when isInOneFloor is set, and builds
 * a coloured tooltip line describing it. The tooltip falls back to the plain description field
 * when the style manifest cannot be loaded or when isInOneFloor is off.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/DodgeIncreasePowerup")]
    public class DodgeIncreasePowerup : ItemBehaviorRoutine
    {
        public PowerUpStatID powerUpStatID;
        public float value;
        public bool isInOneFloor;
        public string description;
        public override void OnDodge(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem)
        {
            if (isInOneFloor)
            {
                Powerup powerup = new Powerup { powerupStatID = powerUpStatID, value = value };
                // The power-up is added as temporary with 1 passed as the second argument, once
                // per dodge.
                characterActor.AddTemporaryPowerUp(powerup, 1);
            }
        }

        public override string Description()
        {
            UITooltipStyleManifest tooltipManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipManifest == null) return description;

            // Positive values use the bonus color; zero or negative values use the negative color
            // and get no "+" sign.
            Color color = value > 0 ? tooltipManifest.colorTextStatBonus : tooltipManifest.colorPanelTextStatValueNegative;
            string powerupName = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerUpStatID.ToString()));
            // Percent stats store fractions, so a value below 1 in magnitude is shown times 100:
            // 0.15 becomes "+15%".
            var isPercent = Powerup.GetSuffix(powerUpStatID, false) == "%";
            if (isInOneFloor)
            {
                isTranslate = true;
                return TranslationUtil.GetTermTranslationSafe("BEHAVIOR_DodgeIncreasePowerup_InOneFloor").Replace("{0}", $"<color=#{RGUtility.ColorToHex(color)}>{(value > 0f ? "+" : "")}{ (Mathf.Abs(value) < 1f & isPercent ? Mathf.RoundToInt(value * 100f) : value) + Powerup.GetSuffix(powerUpStatID, false)} {powerupName}</color>");
            }
            return description;
        }
    }
}
