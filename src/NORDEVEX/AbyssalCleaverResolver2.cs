/*
 * Builds the tooltip text for this resolver from a translated template with three placeholders.
 * The first is filled with a fixed weapon name in the manifest's value color, and the next two
 * with the translated labels of the inherited powerupStatID and secondaryStatID fields in the
 * bonus color. If the tooltip style manifest cannot be loaded from Resources, an empty string is
 * returned.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/AbyssalCleaverResolver2")]
    public class AbyssalCleaverResolver2 : PowerUpConverterCharacterStatNative
    {
        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            isTranslate = true;
            UITooltipStyleManifest globalProfile = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (globalProfile == null)
                return "";
            
            // The weapon name comes from a fixed translation term, so it is the same whatever stat
            // IDs the asset holds.
            string baseWeaponLabel = TranslationUtil.GetTermTranslationSafe("Weapon_WP_U_DivinePunisher_Name");
            string powerUpLabel = TranslationUtil.GetTermTranslationSafe(powerupStatID.ToString().GetPowerup());
            string secStatLabel = TranslationUtil.GetTermTranslationSafe(secondaryStatID.ToString().GetPowerup());
            
            string description = TranslationUtil.GetTermTranslationSafe("DynamicPowerUpResolver_AbyssalCleaver2");
            
            // Two colors are used: the value color only for the weapon name in {0}, and the bonus
            // color for both stat labels.
            string highlightColorValue = globalProfile.colorTextStatValue.ColorToHex();
            string highlightColorBonus = globalProfile.colorTextStatBonus.ColorToHex();
            
            description = description.Replace("{0}", "<color=#" + highlightColorValue + ">" + baseWeaponLabel + "</color>");
            description = description.Replace("{1}", "<color=#" + highlightColorBonus + ">" + powerUpLabel + "</color>");
            description = description.Replace("{2}", "<color=#" + highlightColorBonus + ">" + secStatLabel + "</color>");

            return description;
        }
    }
}
