/*
 * Resolver that converts one stat into another. It reads the character's secondary stat after
 * dynamic resolution and returns value per secondaryValue units of it. GetDescription fills the
 * PowerUp_Converter term for the power-up stat, and again for the item stat, whenever each is set.
 * The two parts are joined with a comma. Small fractions are rewritten as one per N so the tooltip
 * shows whole numbers.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/PowerUpConverter")]
    public class PowerUpConverter : DynamicPowerUpResolver
    {
        public PowerUpStatID secondaryStatID;
        public float secondaryValue;

        //伤害值显示做一下特殊处理
        public bool isDamageBase = false;

        public override float Resolve(
            ICharacterStatProvider statProvider,
            IHeroMovementProvider moveProvider,
            InstancedItem affectedInstancedItem,
            InstancedItem sourceInstancedItem)
        {
            // A zero divisor yields no bonus instead of dividing by zero.
            if (secondaryValue == 0)
            {
                return 0f;
            }
            
            CharacterStat characterStat = statProvider.CharacterStat;
            // For example, a resolved secondary stat of 50 with secondaryValue 10 and value 2
            // gives 50 / 10 * 2 = 10.
            return statProvider.ResolveDynamic(characterStat.GetStatByID(secondaryStatID), secondaryStatID) / secondaryValue * value;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            // Float2DP and Percent stats show %, other stats show nothing, and base damage flagged
            // by isDamageBase shows no suffix.
            string GetSuffix(PowerUpStatID v,bool isDamageBase)
            {
                if (v == PowerUpStatID.DamageBase && isDamageBase)
                {
                    return "";
                }
                var displayMode = Powerup.GetDisplayMode(v);
                switch (displayMode)
                {
                    case StatDisplayMode.Float2DP:
                        return "%";
                    case StatDisplayMode.Percent:
                        return "%";
                }
                return "";
            };

            // Item stats get % only in Float2DP display mode.
            string GetSuffixItemStat(ItemStatID itemStatID, bool isDamageBase)
            {
                var displayMode = Powerup.GetDisplayMode(itemStatID);
                switch (displayMode)
                {
                    case StatDisplayMode.Float2DP:
                        return "%";
                }
                return "";
            };

            var tooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null)
            {
                return "";
            }

            string temp = "PowerUp_Converter";
            string powerUpDescription="";
            Color color = value <= 0 ? tooltipStyleManifest.colorPanelTextStatValueNegative : tooltipStyleManifest.colorTextStatBonus;
            if (powerupStatID != PowerUpStatID.None)
            {
                
                powerUpDescription = TranslationUtil.GetTermTranslationSafe(temp);
                string tempSourceStat = "";
                if (powerupStatID == PowerUpStatID.DamageBase && this.isDamageBase)
                {
                    tempSourceStat = "PowerUpStat_DamageBase";
                }
                else
                {
                    tempSourceStat = I2TermsUtility.GetPowerup(powerupStatID.ToString());
                }

                StatDisplayMode displayMode = Powerup.GetDisplayMode(powerupStatID);

                // bb marks a fraction shown without a percent sign. The source is then displayed
                // as 1 and the secondary amount as secondaryValue / value, so value 0.2 with
                // secondaryValue 1 reads as +1 per 5.
                var bb = GetSuffix(powerupStatID, this.isDamageBase) != "%" && value < 1;
                var tempSourceStatDisplay = TranslationUtil.GetTermTranslationSafe(tempSourceStat);
                var tempValue = value;
                if (bb)
                {
                    tempValue = 1;
                }
                // Percent display mode multiplies by 100, so 0.5 shows as 50%.
                var sourcePowerUpValueDescription = string.Format("<color=#{0}>{1}{2}{3}</color>", RGUtility.ColorToHex(color), value> 0 ? "+" : "", 
                    displayMode == StatDisplayMode.Percent ? value*100 : tempValue
                    ,GetSuffix(powerupStatID, this.isDamageBase));
		        // {0} takes the source amount and name, then {1} below takes the secondary amount
		        // and name.
		        powerUpDescription = powerUpDescription.Replace("{0}", sourcePowerUpValueDescription +" "+tempSourceStatDisplay);

                var tempSecondStat = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(secondaryStatID.ToString()));

                string secondaryCurrencyValue = string.Format("<color=#{0}>{1}{2}</color>", RGUtility.ColorToHex(tooltipStyleManifest.colorTextStatValue), 
                    bb ? Mathf.RoundToInt(secondaryValue / value) : secondaryValue, 
                    GetSuffix(secondaryStatID, false));//你如果是默认，那么从属的一定不是伤害值
                powerUpDescription = powerUpDescription.Replace("{1}", secondaryCurrencyValue + " " + tempSecondStat); 
            }
            string powerUpDescription2;
            // This runs independently of the power-up branch, so a converter with both IDs set
            // produces two sentences.
            if (this.itemStatID != ItemStatID.None)
            {
                powerUpDescription2 = TranslationUtil.GetTermTranslationSafe(temp);
                if (powerUpDescription!="")
                {
                    powerUpDescription = powerUpDescription + ", " + powerUpDescription2;
                }
                else
                {
                    powerUpDescription = powerUpDescription2;
                }
                // Base damage with isDamageBase uses the same fixed term as the power-up branch.
                var tempSourceStat = (itemStatID == ItemStatID.DamageBase && this.isDamageBase) ? "PowerUpStat_DamageBase" : I2TermsUtility.GetItemStat(itemStatID);

                var bb = GetSuffixItemStat(itemStatID, this.isDamageBase) != "%" && value < 1;
                var tempValue = value;
                if (bb)
                {
                    tempValue = 1;
                }
                var tempSourceStatDisplay = TranslationUtil.GetTermTranslationSafe(tempSourceStat);

                // A % item stat below 1 is scaled by 100. Otherwise the possibly rewritten
                // tempValue is shown.
                var sourcePowerUpValueDescription = string.Format("<color=#{0}>{1}{2}{3}</color>", RGUtility.ColorToHex(color)
                    , value > 0 ? "+" : "", (GetSuffixItemStat(itemStatID, this.isDamageBase) == "%" && value < 1) ? value*100 : tempValue, GetSuffixItemStat(itemStatID, this.isDamageBase));

                powerUpDescription = powerUpDescription.Replace("{0}", sourcePowerUpValueDescription+" "+tempSourceStatDisplay);

                var tempSecondStat = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(secondaryStatID.ToString()));

                // When bb rewrote the source to 1, the divisor is rounded to whole units. For
                // example, 1 / 0.3 rounds to 3.
                string secondaryCurrencyValue = string.Format("<color=#{0}>{1}{2}</color>", RGUtility.ColorToHex(tooltipStyleManifest.colorTextStatValue),
                    bb ? Mathf.RoundToInt(secondaryValue / value) : secondaryValue,
                    GetSuffix(secondaryStatID, false));//你如果是默认，那么从属的一定不是伤害值
                powerUpDescription = powerUpDescription.Replace("{1}", secondaryCurrencyValue + " " + tempSecondStat);
            }

            // If both IDs are None, the empty string is returned, with isTranslate still set.
            isTranslate = true;
            return powerUpDescription;
        }
    }
}
