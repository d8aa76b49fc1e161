/*
 * Holds a combination rule and a flag for negating other resolvers as asset data. Its own Resolve
 * always yields 0 and its description is empty.
 */
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/MatchRuleResolver")]
    public class MatchRuleResolver : DynamicPowerUpResolver
    {
        public CombinationRule matchRule;
        public bool negateAllOtherResolvers;

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            return 0;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            return "";
        }
    }
}
