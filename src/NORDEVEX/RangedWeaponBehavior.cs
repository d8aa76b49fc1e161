/*
 * Base class for ranged weapon behaviors. Setup stores the owning weapon, which every other method
 * here reads. The post-processing method copies weapon-wide stats such as lifesteal, item-on-hit
 * chance and super-crit values into an attack component. The remaining virtual members are
 * defaults that subclasses replace.
 */
using UnityEngine;
using Unity.Entities;

namespace NORDEVEX
{
    public class RangedWeaponBehavior : AttackBehavior
    {
        protected StandardRangedWeapon rangedWeapon;
        /// <summary>
        /// Must be called before PostprocessBehaviorAttackComponent, which dereferences
        /// rangedWeapon.
        /// </summary>
        public virtual void Setup(StandardRangedWeapon rangedWeapon)
        {
            this.rangedWeapon = rangedWeapon;
        }
        public virtual bool UseDefaultAimAt(Vector3 position)
        {
            return true;
        }
        public virtual void Shutdown() { }

        public override void PostprocessBehaviorAttackComponent(ref AttackComponent attackComponent)
        {
            attackComponent.lifesteal = rangedWeapon.GetLifeSteal();
            attackComponent.extraLifeStealOnKill = rangedWeapon.GetExtraLifeStealEnemiesDead();
            attackComponent.chanceGiveItemOnHit = rangedWeapon.GetChanceGiveItemOnHit();
            attackComponent.procData2 = rangedWeapon.GetAdditionProcData();
            attackComponent.killTrack = rangedWeapon.KillTrack;   
            attackComponent.superCritChance = rangedWeapon.WeaponStatProvider.GetWeaponSuperCritChance(
                  rangedWeapon.WeaponData, rangedWeapon.InstancedItem.Rarity, rangedWeapon.InstancedItem);
            attackComponent.superCritModifier = rangedWeapon.WeaponStatProvider.GetWeaponSuperCritModifier(
               rangedWeapon.WeaponData, rangedWeapon.InstancedItem.Rarity, rangedWeapon.InstancedItem);
        }

        public virtual void SpawnProjectile(Vector3 sourcePosition, Vector3 targetPosition, bool spawnMuzzle, int projectileIdx) { }

        public virtual void Test()
        {
        }

        /// <summary>
        /// The default keeps the scale as given.
        /// </summary>
        public virtual float CustomProjectileScale(ref EntityManager entityManager, Entity projectileEntity, float originalScale)
        {
            return originalScale;
        }
    }
}
