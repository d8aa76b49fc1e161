/*
 * Variant of HeroStationaryResolver that looks up its value in a rarity-indexed table just before
 * each resolve or description, then hands off to the base logic.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/HeroStationaryResolverTiered")]
    public class HeroStationaryResolverTiered : HeroStationaryResolver
    {
        [SerializeField]
        private List<TieredValue> tieredValues;
        [SerializeField]
        private bool useAffectedItemTier;

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // This overwrites the value field on the shared asset, so value reflects the last
            // rarity used. A missing item falls back to the default ItemRarity.
            value = InventoryItemData.GetTieredValue(tieredValues, (useAffectedItemTier ? affectedInstancedItem?.Rarity : sourceInstancedItem?.Rarity).GetValueOrDefault());
            return base.Resolve(statProvider, moveProvider, affectedInstancedItem, sourceInstancedItem);
        }

        public override string GetDescription(PowerUpStatID powerUpStatID, ItemRarity rarity)
        {
            // The description uses the caller's rarity rather than any item, so tooltips can
            // preview any tier.
            this.value = InventoryItemData.GetTieredValue(tieredValues, rarity);
            return base.GetDescription(powerupStatID, rarity);
        }
    }
}
