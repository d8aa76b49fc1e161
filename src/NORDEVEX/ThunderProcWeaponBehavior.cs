/*
 * On a proc hit, strikes one spot near the hit with a pooled explosion effect and a short-lived
 * damaging entity that also staggers. The spot is a target found within attackRadius of the hit.
 * If none is found, it is a random point in the square around the hit, clipped to the level
 * rectangle. The weapon's area-of-effect stat, scaled once in Setup, sizes the effect's child
 * particle and, above 1, the entity's collider.
 */
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public sealed class ThunderProcWeaponBehavior : MeleeWeaponBehavior
    {
        [SerializeField] private float attackRadius = 4f;

        [SerializeField] private AudioBundle audioBundle;
        [SerializeField] private float pinYPosition;
        [SerializeField] private float scaleAreaOfEffect = 0.1f;
        [SerializeField] private GameObject explosionPrefab;
        [SerializeField] private GameObject castingEntityPrefab;
        /// <summary>
        /// The local offset of the effect's first child at scale 1; it is multiplied by the area
        /// scale.
        /// </summary>
        [SerializeField] private Vector3 defaultLocalPosPs = new Vector3(0f, 5.32f, 0f);

        private ColliderCachetor _colliderCachetor = new ColliderCachetor();

        [Inject] private IEntityPropProvider _entityPropProvider;
        [Inject] private IProximityProvider _proximityProvider;
        [Inject] protected ISoundPlayer _soundPlayer;
        [Inject] private ILevelLayoutProvider _levelLayoutProvider;

        /// <summary>
        /// The particle duration is measured on the first explosion and reused for all later ones.
        /// </summary>
        private bool _extracted;
        private float _extractedDuration;
        private Entity attackEntity;
        /// <summary>
        /// The area scale from the weapon stat; for example, scaleAreaOfEffect 0.1 times an area of
        /// 15 gives 1.5.
        /// </summary>
        private float bonusAoeScale;

        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);
            attackEntity = _entityPropProvider.ConvertEntity(castingEntityPrefab);
            if (weaponPlayer) {
                var standardMeleeWeapon = weaponPlayer as StandardMeleeWeapon;
                if (standardMeleeWeapon)
                {
                    float rawRatio = standardMeleeWeapon.WeaponStatProvider.GetWeaponAreaOfEffect(standardMeleeWeapon.WeaponData, standardMeleeWeapon.InstancedItem.Rarity, standardMeleeWeapon.InstancedItem);
                    bonusAoeScale = AreaOfEffectToScale(rawRatio);
                }
            }
        }

        private float AreaOfEffectToScale(float aoe)
        {
            return scaleAreaOfEffect * aoe;
        }

        public override void ProcOnHit(ProcPoint procPoint)
        {
            var nearestTargetsAroundLocation = _proximityProvider.NearestTargetsAroundLocation(procPoint.position, 0, attackRadius, 1);
            Vector3 position;
            if (nearestTargetsAroundLocation.Length > 0)
            {
                position = (Vector3)nearestTargetsAroundLocation.Pick().position;
            }
            else     // When no target on map recieved then we override a random position around force-position
            {
                Debug.Log($"Cache empty, hit random position around {procPoint.position}");
                float4 boundaryRect = _levelLayoutProvider.GetLevelLayoutRect();
                // The rectangle is read as an x/y minimum corner plus a z/w extent. A proc at x 1
                // with radius 4 and a left edge at 0 gives a range that starts at 0, not at -3.
                float startZ = math.max(procPoint.position.z - attackRadius, boundaryRect.y);
                float startX = math.max(procPoint.position.x - attackRadius, boundaryRect.x);
                float endZ = math.min(procPoint.position.z + attackRadius, boundaryRect.y + boundaryRect.w);
                float endX = math.min(procPoint.position.x + attackRadius, boundaryRect.x + boundaryRect.z);
                position = new Vector3(UnityEngine.Random.Range(startX, endX), 0, UnityEngine.Random.Range(startZ, endZ));
            }


            // The pool places the object at the chosen point first, and its height is then set to
            // pinYPosition.
            var obj = PoolManager.GetPool(explosionPrefab).RetrieveObject(position, Quaternion.identity);
            position.y = pinYPosition;
            obj.transform.position = position;

            var objScale = Vector3.one * bonusAoeScale;
            // The explosion prefab's first child is the particle that gets scaled and offset.
            var childPs = obj.transform.GetChild(0);
            childPs.transform.localScale = objScale;
            childPs.transform.localPosition = defaultLocalPosPs * bonusAoeScale;

            // Returns the object to the pool after its main particle duration.
            DelayedPoolManager.Instance.AddToPoolLater(obj, ExtractDuration(obj));

            SpawnCastingEntity(position, bonusAoeScale);
            if (audioBundle != null)
            {
                _soundPlayer.PlayThrottledSFXSound(audioBundle);
            }
        }

        /// <summary>
        /// Measures the duration once and caches it, since every explosion comes from the same
        /// prefab.
        /// </summary>
        private float ExtractDuration(GameObject expObj)
        {
            if (!_extracted)
            {
                _extractedDuration = expObj.GetMainParticleDuration();
                _extracted = true;
            }

            return _extractedDuration;
        }

        /// <summary>
        /// Creates the damaging entity at the explosion point with a lifetime of 0.25 s. The status
        /// proc data is filled in before the shared postprocess call, so that call sees it. The
        /// cylinder collider is rescaled only for ratios above 1; smaller ratios keep the prefab's
        /// size.
        /// </summary>
        private void SpawnCastingEntity(Vector3 position, float ratio)
        {
            var em = World.DefaultGameObjectInjectionWorld.EntityManager;
            Entity en = em.Instantiate(attackEntity);
            em.SetComponentData(en, new Translation
            {
                Value = position
            });

            IWeaponStatProvider statProvider = weapon.WeaponStatProvider;
            InventoryWeaponData weaponData = weapon.WeaponData;
            InstancedItem instancedItem = weapon.InstancedItem;
            AttackComponent attackComponent = new AttackComponent
            {
                weapon = weaponData.ItemID,
                itemInstanceID = instancedItem.InstanceID,
                impactType = ImpactType.PropNonAlert,
                alwayPassthrough = true,
                passthroughCount = 0,
                manually = true,
            };
            attackComponent.damage = statProvider.GetWeaponSecondDamage(weaponData, instancedItem.Rarity, instancedItem);
            attackComponent.force = statProvider.GetWeaponKnockback(weaponData, instancedItem.Rarity);
            attackComponent.forceOrigin = weapon.Origin;
            attackComponent.critChance = statProvider.GetWeaponCritChance(weaponData, instancedItem.Rarity, instancedItem);
            attackComponent.critModifier = statProvider.GetWeaponCritModifier(weaponData, instancedItem.Rarity, instancedItem);
            attackComponent.multihit = false;

            PostProcessStatusProcData(ref attackComponent);
            PostprocessBehaviorAttackComponent(ref attackComponent);

            em.SetComponentData(en, attackComponent);
            em.SetComponentData(en, new LifeTimeComponent
            {
                lifetime = 0.25f,
                totalLifetime = 0.25f,
                keepAlive = false
            });

            if (ratio > 1)
            {
                _colliderCachetor.UpdateCylinderColliderScale(em, en, ratio);
            }
        }

        /// <summary>
        /// Makes the stagger certain with a chance of 1. The duration is read from the CritModifier
        /// keyed value, and defaults to 0.3 when that value is missing.
        /// </summary>
        private void PostProcessStatusProcData(ref AttackComponent atk)
        {
            atk.hasProc = true;
            atk.procData.statusEffectID = StatusEffectID.Staggered;
            atk.procData.chance = 1f;
            atk.procData.indicatorParameter = 2;
            atk.procData.duration = InventoryItemData.GetKeyedTieredValue(weapon.WeaponData.secondaryStats, weapon.InstancedItem.Rarity, ItemStatID.CritModifier, out float value) ? value : 0.3f;
        }
    }
}
