/*
 * Turns a live dynamic stat into a power-up amount and describes it. Resolve reads the stat from
 * the provider, multiplies it by value and applies the optional cap. GetDescription produces text
 * only for DamageTakenAsDamage. It returns an empty string for every other stat, and also when the
 * tooltip style manifest fails to load.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/DynamicTakeDamagedConverter")]
    public class DynamicTakeDamagedConverter : DynamicPowerUpResolver
    {
        public DynamicStatID            dynamicStatID;
        public PowerUpStatID            secondaryStatID;
        public float                    secondaryValue;
        public bool                     hasUpperLimit;
        /// <summary>
        /// Upper bound applied to the product in Resolve; negative results are not raised.
        /// </summary>
        public float                    upperLimit;
        public string                   descriptionText;
        public string                   devNote;

        #region    ///<Properties>

        #endregion ///</Properties>

        /// <summary>
        /// Same scaling as DynamicStatConverter, but never through a secondary stat.
        /// </summary>
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // Example: 200 damage taken at value 0.05 gives 10, or 8 with a cap of 8.
            float dynamicValue = statProvider.SolveDynamicStat(dynamicStatID);
            float finalValue = dynamicValue * value;
            if (hasUpperLimit)
            {
                finalValue = Mathf.Min(finalValue, upperLimit);
            }
            return finalValue;
        }
        
        /// <summary>
        /// Term key and suffix come from the powerupStatID field.
        /// </summary>
        public override string GetDescription (PowerUpStatID powerUpStatID = PowerUpStatID.Default)
        {
            var tooltipStyle = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyle == null)
            {
                return "";
            }
            string powerupKey  = I2TermsUtility.GetPowerup(powerupStatID.ToString());
            string abilityName = I2TermsUtility.GetItemStat(this.itemStatID, false);
            Color  stat        = value > 0 ? tooltipStyle.colorTextStatBonus : tooltipStyle.colorPanelTextStatValueNegative;
            if (this.dynamicStatID == DynamicStatID.DamageTakenAsDamage)
            {
                string generalDescription = TranslationUtil.GetTermTranslationSafe("DynamicPowerUpResolver_TakeDamaged");
                string suffix             = Powerup.GetSuffix(powerupStatID);
                float tempValue        = value;
                // Small percent ratios are multiplied by 100 for display, so 0.05 shows as 5%.
                if (suffix == "%" && value > 0 && value <= 0.5f)
                {
                    tempValue = value * 100;
                }
                // The plus sign follows tempValue, and the whole phrase, including the stat name,
                // is coloured.
                string             valueText             = $"<color=#{stat.ColorToHex()}>{(tempValue > 0 ? "+" : "")}{tempValue}{suffix} {TranslationUtil.GetTermTranslationSafe(powerupKey)}</color>";
                isTranslate = true;
                return generalDescription.Replace("{0}", valueText);
            }
            // Any other dynamic stat has no description here.
            return "";
        }
    }
}
