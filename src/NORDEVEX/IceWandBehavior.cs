/*
 * Scales ice wand projectiles by the weapon's area-of-effect stat times scaleAreaOfEffect. The box
 * collider is enlarged only when that factor exceeds 1.
 */
using System;
using Unity.Entities;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public class IceWandBehavior : RangedWeaponBehavior
    {
        [SerializeField] float scaleAreaOfEffect = 0.1f;
        float bonusProjcetileScale = 0.0f;
        private ColliderCachetor _colliderCachetor = new ColliderCachetor();
        
        public override void Setup(StandardRangedWeapon rangedWeapon)
        {
            base.Setup(rangedWeapon);
            // If rangedWeapon is null, the bonus stays 0, so every projectile scale becomes 0.
            if (rangedWeapon)
            {
                InstancedItem instancedItem = rangedWeapon.InstancedItem;
                bonusProjcetileScale = AreaOfEffectToScale(rangedWeapon.WeaponStatProvider.GetWeaponAreaOfEffect(rangedWeapon.WeaponData, instancedItem.Rarity, instancedItem));
            }
        }
        public override float CustomProjectileScale(ref EntityManager entityManager, Entity projectileEntity, float originalScale)
        {
            float finalScale = bonusProjcetileScale * originalScale;
            // The ratio equals the bonus itself: an area of 15 × 0.1 = 1.5 grows the collider,
            // while 1 or less leaves it unchanged.
            float ratioBonusScale = finalScale / originalScale;
            if (ratioBonusScale > 1.0f)
            {
                _colliderCachetor.UpdateBoxCollider(entityManager, projectileEntity, ratioBonusScale);
            }

            return finalScale;
        }
        
        float AreaOfEffectToScale(float aoe)
        {
            return aoe * scaleAreaOfEffect;
        }
    }
}
