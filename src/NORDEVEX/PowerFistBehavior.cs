/*
 * Turns a melee hit into a chain of explosions laid in a line along the swing direction. At the
 * start of each attack, AttackTrigger rolls the individual-hit-chance stat, reads the proc-count
 * stat, arms the chain and saves the swing direction. ProcOnHit spends that arming on the first
 * hit and starts the SpawnExplosion coroutine. The coroutine creates one moving damage entity from
 * the prefab converted in Setup. It then spawns pooled effects one at a time with a delay between
 * them, optionally growing both the effect and the entity's cylinder collider at each step.
 */
using System.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class PowerFistBehavior : MeleeWeaponBehavior
    {
        [SerializeField] private AudioBundle explosionAudioBundle;
        [SerializeField] private float explosionDistance;
        [SerializeField] private float explosionForwardDistance = 0.5f;
        [SerializeField] private float forwardOffset;
        [SerializeField] private float posyPin;
        [SerializeField] private float lifeTimeOffset;
        [SerializeField] private float dedayTime;
        [SerializeField] private bool useSecondDamage;
        [SerializeField] private bool scaleByDistance;
        [SerializeField] private float scalePercent;
        [SerializeField] private GameObject explosionPrefab;
        [SerializeField] private GameObject castingEntityPrefab;

        [Inject] private IEntityPropProvider _entityPropProvider;
        [Inject] protected ISoundPlayer _soundPlayer;

        private Entity attackEntity;

        private bool procChance;
        private Vector3 direction;
        /// <summary>
        /// Set by AttackTrigger and cleared by both AttackTrigger and ProcOnHit, so at most one
        /// chain starts per attack, from its first hit.
        /// </summary>
        private bool canActive;
        private int explosionCount;
        private ColliderCachetor _colliderCachetor = new ColliderCachetor();

        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);
            attackEntity = _entityPropProvider.ConvertEntity(castingEntityPrefab);
        }

        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            attackComponent.multihit = false;
        }

        public override void ProcOnHit(ProcPoint procPoint)
        {
            if (!canActive) return;

            // Cleared before the coroutine starts so later hits of the same attack do nothing.
            canActive = false;

            StartCoroutine(SpawnExplosion((Vector3)procPoint.position, direction));
        }

        public override void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
            // A missing stat gives a chance of 1, and Random.Range(0f, 1f) never exceeds 1, so the
            // check below cannot return early. With a chance of 0.3, a roll of 0.5 leaves the
            // attack unarmed.
            var chance = InventoryItemData.GetKeyedTieredValue(weapon.WeaponData.secondaryStats, weapon.InstancedItem.Rarity, ItemStatID.IndividualHitChance, out var value0) ? value0 : 1f;
            procChance = false;
            canActive = false;
            if (Random.Range(0f, 1f) > chance) return;

            // The float stat is truncated, so 2.9 gives two explosions; an absent stat or a value
            // below 1 leaves the attack unarmed.
            explosionCount = (int)(InventoryItemData.GetKeyedTieredValue(weapon.WeaponData.secondaryStats, weapon.InstancedItem.Rarity, ItemStatID.NumberProc, out var value1) ? value1 : 0f);
            if (explosionCount <= 0) return;

            canActive = true;
            // Saved now because ProcOnHit only receives a hit point, not the swing direction.
            direction = triggerData.attackDirection;
        }

        private IEnumerator SpawnExplosion(Vector3 position, Vector3 dir)
        {
            var em = World.DefaultGameObjectInjectionWorld.EntityManager;
            var areaEffect = weapon.WeaponStatProvider.GetWeaponAreaOfEffect(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem);
            var explosionPosition = position + dir * forwardOffset;
            // The two points differ only by dir * (explosionCount - 1) * explosionDistance. With a
            // unit dir, 3 explosions and a spacing of 2, this is 4, the span from the first
            // explosion to the last.
            var totalDistance = Vector3.Distance(position + ((dir * (explosionCount - 1) * explosionDistance) + (dir * forwardOffset)), explosionPosition);
            // Spreads that span over dedayTime * explosionCount: with span 4, delay 0.25 and 3
            // explosions, the speed is 4 / 0.75, about 5.33.
            var speed = totalDistance / (dedayTime * explosionCount);
            var lifetime = lifeTimeOffset;
            // With one explosion the span and speed are both 0, so the entity lives only
            // lifeTimeOffset. Otherwise the added time works out to dedayTime * explosionCount,
            // 0.75 in the example.
            if (speed > 0)
            {
                lifetime += totalDistance / speed;
            }

            var atkEntity = em.Instantiate(attackEntity);
            em.SetComponentData(atkEntity, new Translation { Value = explosionPosition });

            var weaponStatProvider = weapon.WeaponStatProvider;
            var weaponData = weapon.WeaponData;
            var item = weapon.InstancedItem;

            var attackComponent = new AttackComponent
            {
                weapon = weaponData.ItemID,
                itemInstanceID = item.InstanceID,
                impactType = ImpactType.None,
                alwayPassthrough = true,
                passthroughCount = 0,
                manually = true
            };

            var projectileComponent = new ProjectileComponent
            {
                projectileOrbitType = ProjectileOrbitType.None,
                lockMovement = false,
                impactType = ImpactType.NoImpact,
                direction = dir,
                speed = speed,
                destroyManual = true,
                lockAtGroundLevel = false,
                changeCleanDistance = false,
                cleanDistance = 1000f,
                t = 0f,
                startPosition = explosionPosition,
                bounces = 0,
                maxDistance = totalDistance
            };
            em.SetComponentData(atkEntity, projectileComponent);

            attackComponent.damage = !useSecondDamage ?
                weaponStatProvider.GetWeaponDamage(weaponData, item.Rarity, item) :
                weaponStatProvider.GetWeaponSecondDamage(weaponData, item.Rarity, item);
            attackComponent.force = weaponStatProvider.GetWeaponKnockback(weaponData, item.Rarity);
            attackComponent.forceOrigin = weapon.Origin;
            attackComponent.critChance = weaponStatProvider.GetWeaponCritChance(weaponData, item.Rarity, item);
            attackComponent.critModifier = weaponStatProvider.GetWeaponCritModifier(weaponData, item.Rarity, item);
            attackComponent.multihit = false;
            PostprocessBehaviorAttackComponent(ref attackComponent);

            em.SetComponentData(atkEntity, attackComponent);
            em.SetComponentData(atkEntity, new LifeTimeComponent
            {
                lifetime = lifetime,
                totalLifetime = lifetime,
                keepAlive = false
            });

            for (int order = 0; order < explosionCount; order++)
            {
                // Explosion number order sits order * explosionDistance beyond the first point, so
                // order 0 lands on explosionPosition.
                var explosionEntry = position + (dir * order * explosionDistance) + (dir * forwardOffset);
                var explosionEffect = PoolManager.GetPool(explosionPrefab).RetrieveObject(explosionEntry, Quaternion.identity, null);
                explosionEffect.transform.position = explosionEntry;

                DelayedPoolManager.Instance.AddToPoolLater(explosionEffect, 0.5f);
                if (scaleByDistance)
                {
                    // Size grows linearly with order: areaEffect 1 and scalePercent 0.2 give 1,
                    // 1.2 and 1.4.
                    explosionEffect.transform.localScale = Vector3.one * (areaEffect + scalePercent * order);
                    explosionEffect.transform.rotation = Quaternion.LookRotation(dir);
                    
                    // The entity may already be gone once its lifetime runs out, so the collider
                    // is resized to match the effect only while the entity exists.
                    if(em.Exists(atkEntity))
                        _colliderCachetor.UpdateCylinderCollider(em, atkEntity, areaEffect + order * scalePercent);
                }

                PlayExplosionSFX();
                yield return new WaitForSeconds(dedayTime);
            }
        }

        private void PlayExplosionSFX()
        {
            // No sound plays when no bundle is assigned, and the null-conditional also skips it
            // when no sound player was injected.
            if (explosionAudioBundle)
            {
                _soundPlayer?.PlayThrottledSFXSound(explosionAudioBundle);
            }
        }
    }
}
