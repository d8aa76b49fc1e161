/*
 * Supplies an item tag rather than a number. Resolve returns zero, ResolveDynamicTag hands back
 * the configured tag, and GetDescription shows the tag's translated name.
 */
using UnityEngine;
namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/DynamicAddTagResolver")]
    public class DynamicAddTagResolver: DynamicPowerUpResolver
    {
        public ItemTag itemTag;

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            return 0;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            // Unlike the other resolvers, this one needs no tooltip manifest, so it always marks
            // its text as translated.
            this.isTranslate = true;
            return TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetItemTag(itemTag._id));
        }

        /// <summary>
        /// Returns the inspector-assigned tag unchanged.
        /// </summary>
        public override ItemTag ResolveDynamicTag()
        {
            return itemTag;
        }
    }
}
