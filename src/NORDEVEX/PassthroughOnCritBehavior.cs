/*
 * Sets up each projectile and attack component the ranged weapon builds: trails are turned off,
 * the attack uses the changed pass-through logic with a swapped impact, and a status-effect proc
 * may be attached. PostProcessAttackComponent writes the impact fields first and then hands off to
 * ProcConfiguration, which only touches the proc fields.
 */
using UnityEngine;
using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Projectiles switch to secondImpact on their last hit and can carry a preset status-effect
    /// proc.
    /// </summary>
    public class PassthroughOnCritBehavior : RangedWeaponBehavior
    {
        [SerializeField] private ProcConfiguration procConfiguration;
        [SerializeField] private ImpactType secondImpact;
        public override void Setup(StandardRangedWeapon rangedWeapon)
        {
            base.Setup(rangedWeapon);
            var weaponData = rangedWeapon.WeaponData;
        }


        public override void PostProcessProjectileComponent(ref ProjectileComponent projectileComponent)
        {
            // The trail is forced off here, overriding whatever value earlier steps gave it.
            projectileComponent.particleKeepTrail = ProjectileParticleKeepTrail.DISABLE;
        }

        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            attackComponent.changeLogicPassthrough = true;

            attackComponent.secondImpact = secondImpact;

            attackComponent.changeImpactOnLastHit = true;

            // The proc step runs last and reads none of the impact fields set above, so their
            // order does not matter to it.
            ProcConfiguration(ref attackComponent);
        }

        private void ProcConfiguration(ref AttackComponent attackComponent)
        {
            // Only the first preset entry is used. An empty list, or either flag turned off,
            // leaves hasProc unchanged.
            if (procConfiguration.useStatusEffectProc && procConfiguration.usePresetProcValues
                && procConfiguration.procValues.Count > 0)
            {
                attackComponent.hasProc = true;
                // A new ProcData replaces any earlier one, so its unlisted fields take default
                // values.
                attackComponent.procData = new ProcData
                {
                    statusEffectID = procConfiguration.statusEffectID,
                    chance = procConfiguration.procValues[0].chance,
                    duration = procConfiguration.procValues[0].duration,
                    value = procConfiguration.procValues[0].value
                };
            }
        }
    }
}
