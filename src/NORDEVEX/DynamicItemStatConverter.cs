/*
 * Converts an item's own secondary stat into a bonus amount and builds the matching converter
 * tooltip. Resolve adds the affected item's intrinsic secondary stat to each power-up on that item
 * with the same stat id, then scales the total by value per secondaryValue. GetDescription builds
 * text only when dynamicStatID is UsingSecondaryStatID. It colors the target amount from the
 * base-class power-up stat or, if that is undefined, the item stat. It then fills the second slot
 * with the secondary stat and its step.
 */
using NORDEVEX.UI;
using I2.Loc;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/DynamicItemStatConverter")]
    public class DynamicItemStatConverter : DynamicPowerUpResolver
    {
        public DynamicStatID dynamicStatID;

        public ItemStatID secondaryStatID = ItemStatID.Undefined;

        /// <summary>
        /// Step size of the secondary stat: with value 2 and secondaryValue 10, 35 points give 35 /
        /// 10 * 2 = 7.
        /// </summary>
        public float secondaryValue = 0.0f;

        /// <summary>
        /// Also passed to GetSuffix for the target stat, so it can change the shown suffix.
        /// </summary>
        public bool isDamageBase;

        public string descriptionText;

        public bool IsUsingSecondaryStatID
        {
            get { return dynamicStatID == DynamicStatID.UsingSecondaryStatID; }
        }

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // As in InventoryGrid's conversion: value per secondaryValue of the item's secondary
            // stat, intrinsic plus power-ups. A secondaryValue of 0 gives no bonus.
            if (this.secondaryValue == 0) return 0;
            affectedInstancedItem.GetIntrinsicStat(secondaryStatID, out var amount);
            foreach (var powerUp in affectedInstancedItem.PowerUps)
            {
                // Every matching power-up adds to the sum, negative values included.
                if (powerUp.itemStatID == secondaryStatID) amount += powerUp.value;
            }
            // A negative secondaryValue flips the sign of the result.
            return amount / this.secondaryValue * this.value;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var manifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (manifest == null) return "";
            string desstring = "";
            // Damage with isDamageBase uses the base-damage term for both stat kinds.
            string stat_1 = powerupStatID == PowerUpStatID.Damage && isDamageBase ? "PowerUpStat_DamageBase" : I2TermsUtility.GetPowerup(powerupStatID.ToString());
            string stat_2 = itemStatID == ItemStatID.Damage && isDamageBase ? "PowerUpStat_DamageBase" : I2TermsUtility.GetItemStat(itemStatID);
            bool isSmallThanZero = false;
            if (this.IsUsingSecondaryStatID)
            {
                string format = "PowerUp_Converter";
                // Zero and negative values take the negative color.
                Color colorSuffix = value > 0f ? manifest.colorTextStatBonus : manifest.colorPanelTextStatValueNegative;
                // The power-up stat wins, and the item stat is used only when no power-up stat is
                // set.
                if (powerupStatID != PowerUpStatID.Undefined)
                {
                    desstring = TranslationUtil.GetTermTranslationSafe(format);
                    StatDisplayMode mode = Powerup.GetDisplayMode(this.powerupStatID);
                    // Non-percent values under 1 are shown as "+1 per N" instead of a fraction.
                    isSmallThanZero = Powerup.GetSuffix(this.powerupStatID, isDamageBase) != "%" && value < 1;
                    string statKey = TranslationUtil.GetTermTranslationSafe(stat_1);
                    float s_value = value;
                    if (isSmallThanZero) s_value = 1;
                    // Decimal display mode shows value times 100, so 0.2 shows 20, ignoring the
                    // substitution of 1 for small values.
                    string value_1 = $"<color=#{RGUtility.ColorToHex(colorSuffix)}>{((value > 0) ? "+" : "") }{(mode == StatDisplayMode.Decimal? (value*100): s_value)}{Powerup.GetSuffix(this.powerupStatID, isDamageBase)}</color>";
                    desstring = desstring.Replace("{0}", value_1 + " " + statKey);
                }
                else if (itemStatID != ItemStatID.Undefined)
                {
                    desstring = TranslationUtil.GetTermTranslationSafe(format);
                    string statKey = TranslationUtil.GetTermTranslationSafe(stat_2);
                    isSmallThanZero = Powerup.GetSuffix(this.itemStatID, isDamageBase) != "%" && value < 1;
                    float s_value = value;
                    if (isSmallThanZero) s_value = 1;
                    // Percent-suffixed values under 1 are shown times 100, so 0.25 shows 25%.
                    string value_1 = $"<color=#{RGUtility.ColorToHex(colorSuffix)}>{((value > 0) ? "+" : "") }{ (Powerup.GetSuffix(this.itemStatID, isDamageBase) == "%" && value < 1? (value * 100) : s_value) }{Powerup.GetSuffix(this.itemStatID, isDamageBase)}</color>";
                    desstring = desstring.Replace("{0}", value_1 + " " + statKey);
                }

                // When neither target stat is set, desstring is still empty here, so the Replace
                // below changes nothing.
                string stat_3 = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemStat(secondaryStatID));
                // In "per N" mode N is secondaryValue / value rounded: secondaryValue 10 at value
                // 0.5 shows 20.
                string value_2 = $"<color=#{RGUtility.ColorToHex(manifest.colorTextStatValue)}>{(isSmallThanZero ? Mathf.RoundToInt(this.secondaryValue/value): this.secondaryValue)}{Powerup.GetSuffix(this.secondaryStatID, false)}</color>";
                desstring = desstring.Replace("{1}", value_2 + " " + stat_3);
                // Set whenever the secondary-stat path runs, even if the text stayed empty.
                this.isTranslate = true;
            }
            // Without the secondary-stat dynamic id the description is empty.
            return desstring;
        }
    }
}
