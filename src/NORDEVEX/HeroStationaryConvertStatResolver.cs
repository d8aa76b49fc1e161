/*
 * Resolver that grants its value only while the hero's movement state matches a condition:
 * standing still by default, or moving when requireMovement is set. The grant is either flat or
 * scaled by another stat, per secondaryValue units of armor or a character stat. Inspector flags
 * feed the ModifyCharacterStat overrides, and GetDescription builds a coloured, translated tooltip
 * naming the condition and the scaling stat.
 */
using System;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/HeroStationaryConvertStatResolver")]
    public class HeroStationaryConvertStatResolver : DynamicPowerUpResolver
    {
        public PowerUpStatID secondaryStatID;
        public float secondaryValue;
        public bool modifyCharacterStatOverride = true;
        public bool modifyCharacterStatDynamicallyOverride;

        public bool requireMovement;
        public override bool ModifyCharacterStat => modifyCharacterStatOverride;
        public override bool ModifyCharacterStatDynamically => modifyCharacterStatDynamicallyOverride;

        public override float Resolve(
            ICharacterStatProvider statProvider,
            IHeroMovementProvider moveProvider,
            InstancedItem affectedInstancedItem,
            InstancedItem sourceInstancedItem)
        {
            // The match is exclusive: a stationary hero counts only without requireMovement, and a
            // moving hero counts only with it. Every other state resolves to 0.
            if (moveProvider.IsStationary && !requireMovement || !moveProvider.IsStationary && requireMovement)
            {
                if (secondaryStatID == PowerUpStatID.None)
                {
                    return value;
                }
                else if (secondaryStatID == PowerUpStatID.Armor)
                {
                    // Armor is read from the provider directly rather than through GetStatByID.
                    // For example, armor 30 with secondaryValue 10 and value 2 gives 30 / 10 * 2 =
                    // 6. secondaryValue must be nonzero for a finite result.
                    return statProvider.Armor / secondaryValue * value;
                }
                else
                {
                    return statProvider.CharacterStat.GetStatByID(secondaryStatID) / secondaryValue * value;
                }
            }
            return 0;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var tooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null)
            {
                return "";
            }

            string tempSourceStat = I2TermsUtility.GetPowerup(powerupStatID.ToString());
            string tempItemStat = I2TermsUtility.GetItemStat(itemStatID);
            // Zero or negative values take the negative colour, and only strictly positive values
            // get a leading plus.
            Color color = value <= 0 ? tooltipStyleManifest.colorPanelTextStatValueNegative : tooltipStyleManifest.colorTextStatBonus;

            isTranslate = true;

            string powerUpAndValueDescription = "";
            // A power-up stat takes precedence over an item stat. If both are None, the bonus text
            // stays empty.
            if (powerupStatID != PowerUpStatID.None)
            {
                powerUpAndValueDescription = string.Format("<color=#{0}>{1}{2}{3} {4}</color>", RGUtility.ColorToHex(color), value > 0 ? "+" : "", value, Powerup.GetSuffix(powerupStatID), TranslationUtil.GetTermTranslationSafe(tempSourceStat));
            }
            else if (itemStatID != ItemStatID.None)
            {
                powerUpAndValueDescription = string.Format("<color=#{0}>{1}{2}{3} {4}</color>", RGUtility.ColorToHex(color), value > 0 ? "+" : "", value, Powerup.GetSuffix(powerupStatID), TranslationUtil.GetTermTranslationSafe(tempItemStat));
            }

            // With a scaling stat, the condition term puts the bonus text in {0} and, in {1},
            // secondaryValue followed by the scaling stat's suffix and translated name.
            if (secondaryStatID != PowerUpStatID.None)
            {
                string gainConditionName = TranslationUtil.GetTermTranslationSafe(requireMovement ? "HeroConvertStatResolver_Movement" : "HeroConvertStatResolver_Stationary");

                string tempConditionStat = I2TermsUtility.GetPowerup(secondaryStatID.ToString());
                string secondaryValueAndName = $"{secondaryValue}{Powerup.GetSuffix(secondaryStatID)} {TranslationUtil.GetTermTranslationSafe(tempConditionStat)}";
                return gainConditionName.Replace("{0}", powerUpAndValueDescription).Replace("{1}", secondaryValueAndName);
            }
            else
            {
                // Without a scaling stat, the stationary term is used whatever requireMovement
                // says.
                return TranslationUtil.GetTermTranslationSafe("DynamicItemPowerUpInjector_Condition_Stationary").Replace("{0}", powerUpAndValueDescription);
            }
        }
    }
}
