/*
 * Copies one power-up value from an item into the character's stats. ModifyCharacterStat is true
 * and Resolve returns zero. The lookup happens in ResolveCharacterStat, which fetches every
 * power-up on the affected item from the shared inventory manager and returns the value of the one
 * matching secondaryStatID. The description is translated only for EnergyShield.
 */
using NORDEVEX.UI;
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/DynamicGetAdjacentPowerUpOfItem")]
    public class DynamicGetAdjacentPowerUpOfItem : DynamicPowerUpResolver
    {
        public PowerUpStatID secondaryStatID;
        public string description;
        public override bool ModifyCharacterStat => true;
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            return 0f;
        }

        public override float ResolveCharacterStat(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // The inventory manager is resolved from the shared container on every call rather
            // than stored.
            List<Powerup> powerups = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>().GetAllPowerUpOfItem(affectedInstancedItem);
            // Only the first matching power-up counts. Duplicates of the same stat are not summed,
            // and no match gives 0.
            int getIdx = powerups.FindIndex(pU => pU.powerupStatID == this.secondaryStatID);
            if (getIdx != -1)
            {
                return powerups[getIdx].value;
            }
            return 0f;
        }
        public override string GetDescription(PowerUpStatID powerUpStatID = PowerUpStatID.Undefined)
        {
            var manifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            // Without the manifest, and for every stat except EnergyShield, the raw description
            // field is returned and isTranslate is left unchanged.
            if (manifest == null) return this.description;
            if(powerupStatID == PowerUpStatID.EnergyShield)
            {
                string format = TranslationUtil.GetTermTranslationSafe("DynamicGetAdjacentPowerUpOfItem_EnergyShield");
                this.isTranslate = true;
                return format;
            }
            return this.description;
        }
    }
}
