/*
 * Resolver built on DynamicStatConverter that pays out only while the hero is stationary or
 * moving, depending on bonusType. bonusMode picks the payout: the source item's intrinsic item
 * stat times value, the base converter's result, or value itself. GetDescription follows the same
 * choices to build a translated tooltip. When isDamageBase is set, base damage gets a fixed term.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/HeroStationaryResolver")]
    public class HeroStationaryResolver : DynamicStatConverter
    {
        /// <summary>
        /// What condition would we require for the bonus to be applied
        /// </summary>
        public enum BonusType
        {
            Stationary,
            Move
        };

        /// <summary>
        /// How would we apply the given <see cref="BonusType"/>
        /// </summary>
        public enum BonusMode
        {
            /// <summary>
            /// Add a power-up value of this <see cref="ItemStatID"/>
            /// </summary>
            ItemStatID,
            /// <summary>
            /// Resolve through the base stat converter
            /// </summary>
            PowerUpStatID,
            /// <summary>
            /// Add a flat value of <see cref="value"/>
            /// </summary>
            None
        };

        /// <summary>
        /// Chooses which movement state unlocks the bonus. Resolve compares it with
        /// moveProvider.IsStationary on every call.
        /// </summary>
        public BonusType bonusType;
        /// <summary>
        /// Chooses how an unlocked bonus is computed, and also which tooltip text GetDescription
        /// produces.
        /// </summary>
        public BonusMode bonusMode;

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            //Need to know if it is a stationary or move condition
            if (bonusType == BonusType.Stationary && moveProvider.IsStationary || bonusType == BonusType.Move && !moveProvider.IsStationary)
            {
                if (bonusMode == BonusMode.ItemStatID)
                {
                    // With no source item, or one lacking the intrinsic stat, control falls
                    // through to the final return 0. For example, an intrinsic value of 4 with
                    // value 0.5 gives 2.
                    if (sourceInstancedItem != null && sourceInstancedItem.GetIntrinsicStat(itemStatID, out var num2))
                    {
                        return num2 * value;
                    }
                }
                else
                {
                    if(bonusMode == BonusMode.PowerUpStatID)
                    {
                        // The base converter's result is returned unchanged, so only the movement
                        // condition gates it here.
                        return base.Resolve(statProvider, moveProvider, affectedInstancedItem, sourceInstancedItem);
                    }
                    else
                    {
                        return value;
                    }
                }
            }
            return 0;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var tooltipStyleManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipStyleManifest == null) { 
                return "";
            }

            string tempSourceStat = "";
            string suffix = "";
            //有些特殊的词条比如走位伤害，应该是写死并且不能被翻译改变的
            if (powerupStatID == PowerUpStatID.DamageBase && this.isDamageBase)
            {
                tempSourceStat = "PowerUpStat_DamageBase";
            }
            else
            {
                tempSourceStat = I2TermsUtility.GetPowerup(powerupStatID.ToString());
                // Only the non-fixed path gets a unit suffix, so fixed base damage is shown
                // without one.
                suffix = Powerup.GetSuffix(powerupStatID);
            }
            string tempSourceStatDisplay = TranslationUtil.GetTermTranslationSafe(tempSourceStat);
            Color color = value <= 0 ? tooltipStyleManifest.colorPanelTextStatValueNegative : tooltipStyleManifest.colorTextStatBonus;
            // Only the Stationary and Move branches build text. Any other bonusType reaches the
            // descriptionText fallback.
            if (bonusType == BonusType.Stationary)
            {
                isTranslate = true;
                if (bonusMode == BonusMode.ItemStatID)
                {
                    return "";
                }
                else
                {
                    if(bonusMode == BonusMode.PowerUpStatID)
                    {
                        base.GetDescription(powerUpStatID);
                    }
                    else
                    {
                        // A zero flat bonus produces no tooltip text at all.
                        if (value == 0)
                        {
                            return "";
                        }
                        // The sign picks the term variant. Value -3 uses
                        // HeroStationaryResolver_Stationary_Sub and shows "-3", while 3 uses _Add
                        // and shows "+3".
                        string isAddOrSub = value > 0 ? "_Add" : "_Sub";
                        return TranslationUtil.GetTermTranslationSafe($"HeroStationaryResolver_Stationary{isAddOrSub}").Replace("{0}", 
                            $"<color=#{RGUtility.ColorToHex(color)}>{(value > 0 ? "+" : "")}{value}{suffix} {tempSourceStatDisplay}</color>");
                    }
                }
            }
            else if (bonusType == BonusType.Move)
            {
                // The movement tooltip uses one term for every bonusMode, and the sign only
                // affects the colour and the plus.
                return TranslationUtil.GetTermTranslationSafe("HeroStationaryResolver_Movement").Replace("{0}",
                            $"<color=#{RGUtility.ColorToHex(color)}>{(value > 0 ? "+" : "")}{value}{suffix} {tempSourceStatDisplay}</color>");
            }
            // Reached on the stationary branch in PowerUpStatID mode, or when bonusType matches
            // neither case.
            return descriptionText;
        }
    }
}
