/*
 * Minimal resolver that adds its configured value straight to the character stat through
 * ResolveCharacterStat. It contributes 0 through Resolve and returns a constant description
 * string.
 */
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// This is an example resolver that implements ResolveCharacterStat only
    /// </summary>
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/StaticCharacterStatResolver")]
    public class StaticCharacterStatResolver : DynamicPowerUpResolver
    {
        /// <summary>
        /// Reports that this resolver feeds the character-stat path, where ResolveCharacterStat
        /// returns value unchanged.
        /// </summary>
        public override bool ModifyCharacterStat => true;
        public override float ResolveCharacterStat(
            ICharacterStatProvider statProvider,
            IHeroMovementProvider moveProvider,
            InstancedItem affectedInstancedItem,
            InstancedItem sourceInstancedItem)
        {
            return value;
        }

        public override float Resolve(
            ICharacterStatProvider statProvider,
            IHeroMovementProvider moveProvider,
            InstancedItem affectedInstancedItem,
            InstancedItem sourceInstancedItem)
        {
            return 0;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            // The same text is returned for every stat ID.
            return "StaticCharacterStatResolver Test";
        }
    }
}
