/*
 * Turns crit chance above 50 into a scaled bonus for another stat and shows that bonus in
 * tooltips. ResolveCharacterStat computes value × (resolved crit chance − 50) from the provider
 * passed in, so crit below 50 gives a negative result. GetDescription and GetValueDescription
 * repeat the same formula for display. They resolve a provider from the shared container once and
 * cache it in a field. All three copies of the formula must be changed together.
 */
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/DynamicMaatScaleCritChance")]
    public class DynamicMaatScaleCritChanceConverter : DynamicPowerUpResolver
    {
        public string description;

        /// <summary>
        /// Cached on the first tooltip request; ResolveCharacterStat uses its parameter instead.
        /// </summary>
        private ICharacterStatProvider statProvider;
        
        #region    ///<Properties>

        public override bool ModifyCharacterStat => true;
        #endregion ///</Properties>

        /// <summary>
        /// Contributes no direct value; the effect comes through ResolveCharacterStat.
        /// </summary>
        public override float Resolve (ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
            => 0;

        public override float ResolveCharacterStat (ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            float originnal       = statProvider.ResolveDynamic(statProvider.CharacterStat.critChance, PowerUpStatID.CritChance);
            // Example: crit 70 and value 0.5 give 0.5 × 20 = 10; crit 30 gives −10.
            float scalingThreshold = originnal - 50;
            float finalValue      = value * scalingThreshold;
            return finalValue;
        }

        public override string GetDescription (PowerUpStatID powerUpStatID)
        {
            var tooltipStyle = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyle == null)
            {
                return "";
            }
            if (statProvider == null)
                statProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            string temp0 = TranslationUtil.GetTermTranslationSafe("DynamicPowerUp_DynamicMaatScaleCritChanceConverter");
            float originnal       = statProvider.ResolveDynamic(statProvider.CharacterStat.critChance, PowerUpStatID.CritChance);
            float scalingThreshold = originnal - 50;
            float finalValue      = value * scalingThreshold;
            // Zero and negative results both take the negative colour, but a zero result is shown
            // below as a plain, uncoloured 0.
            Color stat = finalValue > 0 ? tooltipStyle.colorTextStatBonus : tooltipStyle.colorPanelTextStatValueNegative;
            // The suffix comes from the inherited powerupStatID field, not from the powerUpStatID
            // parameter.
            string value1 = $"<color=#{stat.ColorToHex()}>{(finalValue > 0 ? "+" : "")}{Mathf.RoundToInt(finalValue)}{Powerup.GetSuffix(powerupStatID)}</color>";
            isTranslate = true;
            return temp0.Replace("{0}", finalValue == 0 ? $"0{Powerup.GetSuffix(powerupStatID)}" : value1);
        }

        public override string GetValueDescription (out string formula)
        {
            // formula is left empty on every path.
            formula = "";
            var tooltipStyle = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyle == null)
            {
                return "";
            }
            if (statProvider == null)
                statProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            float originnal       = statProvider.ResolveDynamic(statProvider.CharacterStat.critChance, PowerUpStatID.CritChance);
            float scalingThreshold = originnal - 50;
            float finalValue      = value * scalingThreshold;
            Color stat = finalValue > 0 ? tooltipStyle.colorTextStatBonus : tooltipStyle.colorPanelTextStatValueNegative;
            string value1 = $"<color=#{stat.ColorToHex()}>{(finalValue > 0 ? "+" : "")}{Mathf.RoundToInt(finalValue)}{Powerup.GetSuffix(powerupStatID)}</color>";
            if (finalValue != 0)
            {
                return value1;
            }

            return $"0{Powerup.GetSuffix(powerupStatID)}";
        }
    }
}
