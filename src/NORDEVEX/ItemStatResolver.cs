/*
 * Resolver that scales a static power-up from the affected item's own data. It finds the first
 * power-up entry matching sourcePowerupID and returns that entry's value times value, rounded to
 * an integer.
 */
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/ItemStatResolver")]
    public class ItemStatResolver : DynamicPowerUpResolver
    {
        public PowerUpStatID sourcePowerupID;

        public override float Resolve(
            ICharacterStatProvider statProvider,
            IHeroMovementProvider moveProvider,
            InstancedItem affectedInstancedItem,
            InstancedItem sourceInstancedItem)
        {
            if(affectedInstancedItem.ItemData.powerups != null)
            {
                // Only the first matching entry counts, and a missing list or no match gives 0.
                // For example, 7 * 0.4 = 2.8 rounds to 3.
                var statIndex = affectedInstancedItem.ItemData.powerups.FindIndex(x => x.powerupStatID == sourcePowerupID);
                if (statIndex != -1)
                {
                    return Mathf.RoundToInt(affectedInstancedItem.ItemData.powerups[statIndex].value * value);
                }
            }
            return 0;
        }

        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            return "";
        }
    }
}
