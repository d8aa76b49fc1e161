/*
 * Supplies extra set-bonus levels rather than a stat amount. IsDynamicAddSetBonus returns true and
 * Resolve returns 0, so the effect is read through ResolveDynamicAddSetBonus. That method hands
 * back the effectiveness and tag list through out parameters and returns the floored base value as
 * the level count. GetDescription shows either an increase or reduce line with the floored value
 * or, when tags are set, a tag-list line with the effectiveness as a percent.
 */
using System.Collections.Generic;
using UnityEngine;
namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/DynamicAddSetBonusResolver")]
    public class DynamicAddSetBonusResolver : DynamicPowerUpResolver
    {
        /// <summary>
        /// Fraction shown as a percent in the tag text, so 0.25 shows +25%.
        /// </summary>
        public float bonusEffectiveness;
        public List<ItemTag> affectCategories;

        public override bool IsDynamicAddSetBonus => true;

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // Contributes no stat amount.
            return 0;
        }

        /// <summary>
        /// The returned count floors value, so 1.9 adds one set bonus level; categories are never
        /// returned null.
        /// </summary>
        public override int ResolveDynamicAddSetBonus(out float bonusEffectiveness, out List<ItemTag> affectCategories)
        {
            bonusEffectiveness = this.bonusEffectiveness;
            affectCategories = new List<ItemTag>();
            if(this.affectCategories != null)
            {
                // The asset's own list is returned, not a copy, so a caller that changes it
                // changes the asset.
                affectCategories = this.affectCategories;
            }
            // Floored so fractional asset values cannot add partial set levels.
            return Mathf.FloorToInt(this.value);
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            string description = "";
            // Zero and negative values pick the reduce term, and the floored value is inserted as
            // is, so -1.5 shows -2.
            string key = value > 0 ? "AddSetBonusResolver_Increases" : "AddSetBonusResolver_Reduces";
            description = TranslationUtil.GetTermTranslationSafe(key);
            description = description.Replace("{0}", Mathf.FloorToInt(value).ToString());
            // When tags are set the tag-specific text replaces the increase/reduce text entirely.
            if(affectCategories != null && affectCategories.Count>0)
            {
                key = "AddSetBonusResolver_Increases_ByTag";
                string categories = "";
                for(int i =0; i< affectCategories.Count; i++)
                {
                    string category = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemTag(affectCategories[i]._id.ToString()));
                    // Separators go only between names, never after the last one.
                    categories += category + (i != affectCategories.Count - 1 ? ", " : "");
                }
                description = TranslationUtil.GetTermTranslationSafe(key);
                string bonus = $"{Mathf.FloorToInt(bonusEffectiveness*100)}";
                // Zero or negative effectiveness gets neither a plus sign nor a percent sign.
                if (bonusEffectiveness > 0)
                {
                    bonus = "+" + bonus + "%";
                }
                description = description.Replace("{0}", bonus);
                description = description.Replace("{1}", categories);
            }
            return description;
        }
    }
}
