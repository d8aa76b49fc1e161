/*
 * Resolver that adds a fixed amount to the character stat instead of the dynamic stat. Resolve
 * yields 0, ResolveCharacterStat returns the configured value, and FixedCharacterStat reports
 * true. The tooltip is a translated per-stat term with the value coloured and suffixed. When the
 * tooltip style manifest cannot be loaded, it falls back to the raw description text.
 */
using System;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/FixedStatResolver")]
    public class FixedStatResolver : DynamicPowerUpResolver
    {
        public string description;

        public override bool FixedCharacterStat => true;

        public override float Resolve(
            ICharacterStatProvider statProvider,
            IHeroMovementProvider moveProvider,
            InstancedItem affectedInstancedItem,
            InstancedItem sourceInstancedItem)
        {
            return 0;
        }

        public override float ResolveCharacterStat(
            ICharacterStatProvider statProvider,
            IHeroMovementProvider moveProvider,
            InstancedItem affectedInstancedItem,
            InstancedItem sourceInstancedItem)
        {
            return value;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID = 0)
        {
            var tooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null)
            {
                return description;
            }
            isTranslate = true;
            // The term key is built from the inherited powerupStatID field. Values below 1 are
            // shown as percentages, so 0.5 prints as 50 while 3 prints as 3.
            return TranslationUtil.GetTermTranslationSafe($"FixedStatResolver_{powerupStatID}_AllWeapon").Replace("{0}",
                $"<color=#{RGUtility.ColorToHex(tooltipStyleManifest.colorTextStatValue)}>{(value < 1 ? value * 100 : value)}{Powerup.GetSuffix(powerupStatID)}</color>");

        }
    }
}
