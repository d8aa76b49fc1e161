/*
 * Turns the stop of an ice status indicator into an area explosion for the weapon instance that
 * applied it. Setup subscribes HandleStopIndicator to the status effect system's stop event, and
 * Shutdown removes that subscription. When a matching stop arrives, the handler stores the
 * status's accumulated value in damageAccumulated and triggers the base explosion at the
 * indicator's position. CreatAttackComponent then reads damageAccumulated to set the explosion
 * damage, so the field must be written before the explosion is built. Projectile and attack
 * components from this behaviour are also adjusted so that projectiles are cleaned up when they
 * touch walls.
 */
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Physics;
using UnityEngine;
using UnityEngine.Serialization;
using VContainer;
using Random = UnityEngine.Random;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine.Events;

namespace NORDEVEX
{
    /// <summary>
    /// Ice crossbow: when an IceExplosion status indicator from this weapon instance stops, it
    /// explodes at the indicator's position. The damage comes from the value accumulated on the
    /// status.
    /// </summary>
    public class IceCrossbowBehavior : OnImpactBehavior
    {
        [SerializeField] private ImpactType impactType = ImpactType.Type1;

        [SerializeField] private ProcConfiguration iceBombProcConfiguration;

        /// <summary>
        /// Floor for the explosion damage. An accumulated value of 0.4 with this set to 1 deals 1,
        /// while an accumulated value of 25 deals 25.
        /// </summary>
        [SerializeField] private float minDamageExplosion = 1;
        [SerializeField] private ShakeType shakeType;

        /// <summary>
        /// Written only by HandleStopIndicator and kept until the next matching stop, so it always
        /// holds the value of the most recent ice explosion.
        /// </summary>
        private float damageAccumulated;
        
        /// <summary>
        /// GetOrCreateSystem makes sure there is a system to subscribe to; Shutdown only
        /// unsubscribes if one exists.
        /// </summary>
        public override void Setup(StandardRangedWeapon rangedWeaponBehavior)
        {
            base.Setup(rangedWeaponBehavior);
            var statusEffectSystem =
                World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<StatusEffectSystem>();
            if (statusEffectSystem != null)
            {
                // Each Setup adds one subscription and each subscription runs the handler once per
                // event, so every Setup must be paired with exactly one Shutdown.
                statusEffectSystem.OnStopIndicator += HandleStopIndicator;
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
            var statusEffectSystem =
                World.DefaultGameObjectInjectionWorld.GetExistingSystem<StatusEffectSystem>();
            if (statusEffectSystem != null)
            {
                statusEffectSystem.OnStopIndicator -= HandleStopIndicator;
            }
        }

        /// <summary>
        /// The event fires for every weapon, so filter on this instance id and the IceExplosion
        /// status.
        /// </summary>
        private void HandleStopIndicator(StatusEffectCommand cmd)
        {
            if (rangedWeapon.InstancedItem.InstanceID == cmd.instancedItemID && cmd.statusID == StatusEffectID.IceExplosion)
            {
                if (debug)
                {
                    Debug.Log("Ice explosion: " + cmd.accumulatedValue.ToString(), gameObject);
                }
                // The explosion centres on the indicator entity rather than the affected entity,
                // so the indicator must still carry a Translation when the stop event fires.
                Translation translation = entityManager.GetComponentData<Translation>(cmd.indicatorEntity);

                // Stored before HandleExplosion, which reads it when building the explosion.
                damageAccumulated = cmd.accumulatedValue;
                HandleExplosion(translation.Value, Vector3.up, cmd.entity, true);
            }
        }

        /// <summary>
        /// This override does not call the base and has an empty body, so on-hit proc points do
        /// nothing for this behaviour.
        /// </summary>
        public override void ProcOnHit(ProcPoint procPoint)
        {
        }

        /// <summary>
        /// The explosion hits manually with the accumulated damage, at least minDamageExplosion. A passthrough count of 10000 lets
        /// it reach every enemy in the area.
        /// </summary>
        protected override void CreatAttackComponent(InventoryWeaponData weaponData, IWeaponStatProvider statProvider, InstancedItem instancedItem, Vector3 spawnPos, out AttackComponent attackComponent, bool isFirstImpact = false)
        {

            float secondDamage = rangedWeapon.WeaponStatProvider.GetWeaponSecondDamage(rangedWeapon.WeaponData, rangedWeapon.InstancedItem.Rarity, rangedWeapon.InstancedItem);

            attackComponent = new AttackComponent
            {
                weapon = weaponData.ItemID,
                itemInstanceID = instancedItem.InstanceID,
                impactType = impactType,
                shakeType = shakeType,
                alwayPassthrough = false,
                passthroughCount = 10000,
                manually = true,
                damage = Mathf.Max(damageAccumulated, minDamageExplosion),
                force = statProvider.GetWeaponKnockback(weaponData, instancedItem.Rarity),
                forceOrigin = spawnPos.ToPinnedY(),
                critChance = statProvider.GetWeaponCritChance(weaponData, instancedItem.Rarity, instancedItem),
                critModifier = statProvider.GetWeaponCritModifier(weaponData, instancedItem.Rarity, instancedItem),
                multihit = false,
                hasProc = false,

            };

            // Proc data is added before post-processing, so PostprocessBehaviorAttackComponent
            // sees the final hasProc and procData values.
            this.ProcConfiguration(ref attackComponent);

            PostprocessBehaviorAttackComponent(ref attackComponent);
        }

        public override void PostProcessProjectileComponent(ref ProjectileComponent projectileComponent)
        {
            base.PostProcessProjectileComponent(ref projectileComponent);
            // Projectiles are destroyed when they touch a wall, and their particle trail is kept
            // only for that kind of destruction.
            projectileComponent.cleanMode = ProjectileCleanMode.DestroyOnWallTouch;
            projectileComponent.particleKeepTrail = ProjectileParticleKeepTrail.WhenDestroyOnWallTouch;
        }
        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            base.PostProcessAttackComponent(ref attackComponent);
            // Set on every attack component that passes through this behaviour, after the base has
            // made its own changes.
            attackComponent.forceCleanDislocating = true;
        }

        /// <summary>
        /// Unlike the flamethrower, any missing secondary stat is used as whatever value the lookup
        /// writes out, with no fallback.
        /// </summary>
        private void ProcConfiguration(ref AttackComponent attackComponent)
        {
            if (iceBombProcConfiguration.useStatusEffectProc)
            {
                // Preset values need at least one entry, and only the first entry is used.
                if (iceBombProcConfiguration.usePresetProcValues && iceBombProcConfiguration.procValues.Count > 0)
                {
                    attackComponent.hasProc = true;
                    attackComponent.procData = new ProcData()
                    {
                        statusEffectID = iceBombProcConfiguration.statusEffectID,
                        chance = iceBombProcConfiguration.procValues[0].chance,
                        duration = iceBombProcConfiguration.procValues[0].duration,
                        value = iceBombProcConfiguration.procValues[0].value
                    };
                }
                else if (iceBombProcConfiguration.useWeaponSecondaryStats)
                {
                    attackComponent.hasProc = true;

                    var weaponData = rangedWeapon.WeaponData as InventoryWeaponData;
                    var instancedItem = rangedWeapon.InstancedItem;

                    InventoryItemData.GetKeyedTieredValue(weaponData.secondaryStats, instancedItem.Rarity, ItemStatID.Chance, out float chance);
                    InventoryItemData.GetKeyedTieredValue(weaponData.secondaryStats, instancedItem.Rarity, ItemStatID.Duration, out float duration);
                    // The proc value here comes from the IceDamage secondary stat, not from the
                    // weapon's second-damage stat.
                    InventoryItemData.GetKeyedTieredValue(weaponData.secondaryStats, instancedItem.Rarity, ItemStatID.IceDamage, out float iceDamage);
                    
                    attackComponent.procData = new ProcData()
                    {
                        statusEffectID = iceBombProcConfiguration.statusEffectID,
                        chance = chance,
                        duration = duration,
                        value = iceDamage
                    };
                }
                
            }
        }
    }
}
