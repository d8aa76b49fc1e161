/*
 * Builds the tooltip text for this resolver. It loads the shared tooltip style manifest from
 * Resources and translates the labels of the inherited powerupStatID and secondaryStatID fields.
 * It then substitutes those labels, wrapped in rich-text color tags, into a translated template.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/AbyssalCleaverResolver1")]
    public class AbyssalCleaverResolver1 : DynamicStatConverter
    {
        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            isTranslate = true;
            UITooltipStyleManifest globalProfile = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            // Without the style manifest there is no highlight color, so an empty description is
            // returned instead of an uncolored one.
            if (globalProfile == null)
                return "";

            string powerUpLabel = TranslationUtil.GetTermTranslationSafe(powerupStatID.ToString().GetPowerup());
            string secStatLabel = TranslationUtil.GetTermTranslationSafe(secondaryStatID.ToString().GetPowerup());
            
            string description = TranslationUtil.GetTermTranslationSafe("DynamicPowerUpResolver_AbyssalCleaver1");
            
            string highlightColor = globalProfile.colorTextStatBonus.ColorToHex();
                     
            // Each placeholder becomes "<color=#" + hex + ">" + label + "</color>". Replace swaps
            // every occurrence, and a template lacking a placeholder is left unchanged.
            description = description.Replace("{0}", "<color=#" + highlightColor + ">" + powerUpLabel + "</color>");
            description = description.Replace("{1}", "<color=#" + highlightColor + ">" + secStatLabel + "</color>");

            return description;
        }
    }
}
