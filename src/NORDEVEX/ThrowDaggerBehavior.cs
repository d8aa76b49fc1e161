/*
 * Adjusts each ranged attack before it is created: the attack switches to the secondImpact impact
 * type on its last hit, and its projectile uses the RandomSinOptimized_2 particle trail.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    public class ThrowDaggerBehavior : RangedWeaponBehavior
    {
        [SerializeField] private ImpactType secondImpact;
        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            attackComponent.changeImpactOnLastHit = true;
            attackComponent.secondImpact = secondImpact;
        }

        public override void PostProcessProjectileComponent(ref ProjectileComponent projectileComponent)
        {
            projectileComponent.particleKeepTrail = ProjectileParticleKeepTrail.RandomSinOptimized_2;
        }
    }
}
