/*
 * Provides two numeric paths and a tooltip builder with several templates. Resolve produces a
 * value only in ItemCountByCategory mode: it asks the stat provider to count items of
 * weaponCategory and multiplies the count by value. GetInjectValue instead reads sourceStatID from
 * the affected item's own power-up list and scales it by value, optionally only while the hero
 * stands still. GetDescription formats value as a percentage of the power-up or item stat, then
 * picks a template from addItemPowerUp, requireCondition and requireStationary, falling back to
 * descriptionText.
 */
using NORDEVEX.UI;
using I2.Loc;
using UnityEngine;
using VContainer;
namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/DynamicItemPowerUpInjector")]
    public class DynamicItemPowerUpInjector : DynamicPowerUpResolver
    {
        public string descriptionText;

        /// <summary>
        /// GetInjectValue looks this stat up in the affected item's power-ups. It is also named as
        /// {1} in the unconditional description.
        /// </summary>
        public PowerUpStatID sourceStatID;

        public DynamicStatID dynamicStatID;

        /// <summary>
        /// Used only by GetDescription here. True selects the category-count template, and false
        /// selects the condition templates.
        /// </summary>
        public bool addItemPowerUp = false;

        public ItemTag weaponCategory;

        /// <summary>
        /// Takes effect only together with requireStationary, where it gates GetInjectValue and
        /// selects the stationary template. On its own it blocks nothing and leads the description
        /// to descriptionText.
        /// </summary>
        public bool requireCondition;

        public bool requireStationary;

        public bool IsItemCountByCateGory
        {
            get { return dynamicStatID == DynamicStatID.ItemCountByCategory; }
        }

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            float resolve = 0f;
            // Any other dynamicStatID leaves resolve at 0, so the result is zero whatever value
            // is.
            if (IsItemCountByCateGory)
            {
                resolve = statProvider.SolveDynamicPowerUp(dynamicStatID, new DynamicPowerup { weaponCategory = this.weaponCategory });
            }
            return resolve * value;
        }

        public float GetInjectValue(InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // When both flags are set and the hero is moving, nothing is injected.
            if (requireCondition && requireStationary && !CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>().IsStationary)
            {
                return 0;
            }
            if (affectedInstancedItem.ItemData.powerups != null)
            {
                // Only the first power-up with sourceStatID is used. An item power-up of 10 with
                // value 0.5 injects 5. A missing list or no match gives 0.
                int getIdx = affectedInstancedItem.ItemData.powerups.FindIndex(x => x.powerupStatID == this.sourceStatID);
                if (getIdx != -1)
                {
                    return affectedInstancedItem.ItemData.powerups[getIdx].value * this.value;
                }
            }
            return 0;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var manifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (manifest == null) return "";
            string statKey = I2TermsUtility.GetPowerup(powerupStatID.ToString());
            string itemStatKey = I2TermsUtility.GetItemStat(itemStatID);
            Color colorSuffix = value > 0f ? manifest.colorTextStatBonus : manifest.colorPanelTextStatValueNegative;
            string desscription = "";
            // powerupStatID takes priority when both stat IDs are set. If neither is set, the
            // amount text stays empty.
            if (powerupStatID != PowerUpStatID.Undefined)
            {
                // The value is always shown as a percentage, so 0.25 prints as +25%. Non-positive
                // values get no '+' and use the negative color.
                desscription = $"<color=#{RGUtility.ColorToHex(colorSuffix)}>{((value > 0) ? "+" : "") }{value * 100}%</color> {TranslationUtil.GetTermTranslationSafe(statKey)}";
            }
            else if (itemStatID != ItemStatID.Undefined)
            {
                desscription = $"<color=#{RGUtility.ColorToHex(colorSuffix)}>{((value > 0) ? "+" : "") }{value * 100}%</color> {TranslationUtil.GetTermTranslationSafe(itemStatKey)}";
            }
            // With notUseI2Key set, only the bare formatted amount is returned, with no template
            // and without setting isTranslate.
            if (notUseI2Key)  return desscription;
            
            if (!this.addItemPowerUp)
            {
                if (this.requireCondition)
                {
                    if (this.requireStationary)
                    {
                        string format = TranslationUtil.GetTermTranslationSafe("DynamicItemPowerUpInjector_Condition_Stationary");
                        this.isTranslate = true;
                        return format.Replace("{0}", desscription);
                    }
                }
                else
                {
                    string format = TranslationUtil.GetTermTranslationSafe("DynamicItemPowerUpInjector_Not_Condition");
                    string stat_1 = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(sourceStatID.ToString()));
                    this.isTranslate = true;
                    return format.Replace("{0}", desscription).Replace("{1}", stat_1);
                }
            }
            else
            {
                if (IsItemCountByCateGory)
                {
                    string format = TranslationUtil.GetTermTranslationSafe("DynamicItemPowerUpInjector_ItemCountByCategory");
                    string itemCategoryKey = I2TermsUtility.GetItemTag(weaponCategory._id);
                    this.isTranslate = true;
                    return format.Replace("{0}", desscription).Replace("{1}", TranslationUtil.GetTermTranslationSafe(itemCategoryKey));
                }
            }
            // Reached when requireCondition is set without requireStationary, or when
            // addItemPowerUp is set in any mode other than ItemCountByCategory.
            return this.descriptionText;
        }
    }
}
