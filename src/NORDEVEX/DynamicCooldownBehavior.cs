/*
 * Gives a melee weapon a cooldown that uses its AttackSpeedRating secondary stat only while the
 * hero stands still. When moving, the bonus is zeroed before the stat provider computes attack
 * speed.
 */
using VContainer;

namespace NORDEVEX
{
    public class DynamicCooldownBehavior : MeleeWeaponBehavior
    {
        [VContainer.Inject] IHeroMovementProvider _movementProvider;

        public override float CustomCooldown()
        {
            ItemRarity insRarity = weapon.InstancedItem.Rarity;

            var instancedItem = weapon.InstancedItem;

            // The opposite condition from DualSickleBehavior. The stat is truncated to int, so 7.9
            // becomes 7.
            if (_movementProvider.IsStationary)
            {
                if (InventoryItemData.GetKeyedTieredValue(weapon.WeaponData.secondaryStats,
                    insRarity, ItemStatID.AttackSpeedRating, out float coolDownBonus))
                {
                    instancedItem.AttackSpeedBonus = (int) coolDownBonus;
                }
                else
                {
                    instancedItem.AttackSpeedBonus = 0;
                }
            }
            else
            {
                instancedItem.AttackSpeedBonus = 0;
            }


            return weapon.WeaponStatProvider.GetWeaponAttackSpeed(weapon.WeaponData,
                insRarity, instancedItem);
        }
    }
}
