/*
 * Resolver asset that adds nothing to stat resolution and has an empty tooltip. Its real job is
 * GetModifier, which works out how many rarity steps an item may be raised, capped at maxRarity.
 */
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/DynamicUpTierResolver")]
    public class DynamicUpTierResolver : DynamicPowerUpResolver
    {
        public ItemRarity maxRarity = ItemRarity.Epic;

        public int uptier = 1;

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
            return "";
        }

        /// <summary>
        /// Returns the step count clamped so that rarity plus steps never passes maxRarity. For
        /// example, a rarity one step below maxRarity with uptier 2 gets min(r + 2, r + 1) - r = 1,
        /// and an item already at maxRarity gets 0.
        /// </summary>
        public int GetModifier(ItemRarity rarity)
        {
            return Mathf.Min((int)rarity+uptier,(int)maxRarity)-(int)rarity;
        }
    }
}
