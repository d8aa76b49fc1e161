/*
 * Character-stat converter. ResolveCharacterStat returns value per secondaryValue units of a
 * secondary stat, counted only when that stat has the sign chosen by isPositive. Resolve yields 0
 * and ModifyCharacterStat is true. When dynamicStatID is set, the calculation goes to the
 * provider's SolveDynamicPowerUp instead. GetDescription builds the matching converter tooltip,
 * switching to a dynamic-stat term in that mode.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/PowerUpConverterCharacterStatNative")]
    public class PowerUpConverterCharacterStatNative : DynamicPowerUpResolver
    {
        public DynamicStatID dynamicStatID;
        public PowerUpStatID secondaryStatID;
        public float secondaryValue;
        /// <summary>
        /// Chooses whether positive or negative values of the resolved secondary stat trigger the
        /// conversion.
        /// </summary>
        public bool isPositive;

        public override bool ModifyCharacterStat => true;

        /// <summary>
        /// True when a dynamic stat is configured. This sends both resolution and description down
        /// the dynamic-stat paths.
        /// </summary>
        public bool IsUsingDynamicStatID => dynamicStatID != DynamicStatID.None;

        public override float ResolveCharacterStat(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // A zero divisor means no conversion, in dynamic mode as well.
            if (secondaryValue == 0)
            {
                return 0f;
            }

            // Dynamic mode skips the sign filter entirely and scales the provider's result by
            // value.
            if (IsUsingDynamicStatID)
                return statProvider.SolveDynamicPowerUp(dynamicStatID, new DynamicPowerup()
                {
                    secondaryStatID = secondaryStatID,
                    secondaryValue = secondaryValue
                }) * value;

            CharacterStat characterStat = statProvider.CharacterStat;

            // A resolved stat of exactly zero triggers neither mode.
            if (!isPositive && statProvider.ResolveDynamic(characterStat.GetStatByID(secondaryStatID), secondaryStatID) >= 0)
            {
                return 0f;
            }
            else if (isPositive && statProvider.ResolveDynamic(characterStat.GetStatByID(secondaryStatID), secondaryStatID) <= 0)
            {
                return 0f;
            }


            var tempSecondaryValue = secondaryValue;

            // The divisor is forced to the stat's sign, so the quotient is positive and the result
            // takes value's sign. For example, stat -20 with secondaryValue 10 and isPositive
            // false gives -20 / -10 * value = 2 * value.
            if (secondaryValue > 0 && !isPositive || secondaryValue < 0 && isPositive)
            {
                tempSecondaryValue = -1 * tempSecondaryValue;
            }

            return statProvider.ResolveDynamic(characterStat.GetStatByID(secondaryStatID), secondaryStatID) / tempSecondaryValue * value;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            string GetSuffix(PowerUpStatID p)
            {
                var displayMode = Powerup.GetDisplayMode(p);

                switch (displayMode)
                {
                    case StatDisplayMode.Float2DP:
                        return "%";
                    case StatDisplayMode.Percent:
                        return "%";
                }
                return "";
            };

            var tooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null)
            {
                return "";
            }

            string temp = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter");
            string powerUpDescription = temp;
            var tempSourceStat = I2TermsUtility.GetPowerup(powerupStatID.ToString());


            StatDisplayMode displayMode = Powerup.GetDisplayMode(powerupStatID);

            // Any value below 1 is rewritten as one per N for display, whatever the display mode.
            // Value 0.25 with a divisor of 2 reads as +1 per 8.
            var bb = value < 1;
            var tempSourceStatDisplay = TranslationUtil.GetTermTranslationSafe(tempSourceStat);
            Color color = value <= 0 ? tooltipStyleManifest.colorPanelTextStatValueNegative : tooltipStyleManifest.colorTextStatBonus;
            var tempValue = value;


            var tempSecondValue = secondaryValue;
            // Mirrors the sign flip in ResolveCharacterStat so the tooltip shows the divisor
            // actually used. Dynamic mode keeps the configured sign.
            if (secondaryValue > 0 && !isPositive || secondaryValue < 0 && isPositive)
            {
                if(!IsUsingDynamicStatID)
                tempSecondValue = -1 * tempSecondValue;
            }

            if (bb)
            {
                tempValue = 1;
            }
            string sourcePowerUpValueDescription;
            sourcePowerUpValueDescription = string.Format("<color=#{0}>{1}{2}{3}</color>", RGUtility.ColorToHex(color)
                , value > 0 ? "+" : "", tempValue, GetSuffix(powerupStatID));

            powerUpDescription = powerUpDescription.Replace("{0}", sourcePowerUpValueDescription+ " "+ tempSourceStatDisplay);

            var tempSecondStat = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(secondaryStatID.ToString()));

            string secondaryCurrencyValue = string.Format("<color=#{0}>{1}{2}</color>", RGUtility.ColorToHex(tooltipStyleManifest.colorTextStatValue),
                bb ? Mathf.RoundToInt(tempSecondValue / value) : tempSecondValue,
                GetSuffix(secondaryStatID));//你如果是默认，那么从属的一定不是伤害值
            powerUpDescription = powerUpDescription.Replace("{1}", secondaryCurrencyValue + " " + tempSecondStat);

            // Dynamic mode replaces all the text built above with a dynamic-stat term whose key
            // ends in DynamicStatID.Widening. Its {1} holds only the amount, with no suffix or
            // stat name.
            if (IsUsingDynamicStatID)
            {
                powerUpDescription = TranslationUtil.GetTermTranslationSafe("PowerUp_Converter_DynamicStat_" + DynamicStatID.Widening);
                powerUpDescription = powerUpDescription.Replace("{0}", sourcePowerUpValueDescription + " " + tempSourceStatDisplay);

                string secondaryValueDescription = string.Format("<color=#{0}>{1}</color>",
                RGUtility.ColorToHex(tooltipStyleManifest.colorTextStatValue),
                bb ? Mathf.RoundToInt(tempSecondValue / value) : tempSecondValue);
                powerUpDescription = powerUpDescription.Replace("{1}", secondaryValueDescription??"");
            }
            isTranslate = true;
            return powerUpDescription;
        }

        /// <summary>
        /// Always 0. The converted amount comes from ResolveCharacterStat.
        /// </summary>
        public override float Resolve(
            ICharacterStatProvider statProvider,
            IHeroMovementProvider moveProvider,
            InstancedItem affectedInstancedItem,
            InstancedItem sourceInstancedItem)
        {
            return 0;
        }
    }
}
