/*
 * When the hero blocks damage, spawns a rotated explosion VFX at the hero and fires a short-lived
 * ECS attack entity around the hero. The VFX faces the damage source, and the entity's collider is
 * a cylinder of the configured radius. The entity prefab is converted once through
 * IEntityPropProvider and cached on this asset, and each block instantiates a copy with its
 * attack, transform and lifetime data set. The damage is a base value plus an optional scaled
 * power-up stat.
 */
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/ShieldBlockExplosionRoutine")]
    public class ShieldBlockExplosionRoutine : ItemBehaviorRoutine
    {
        public float lifeTime = 0.2f;
        public float angleDamage = 120f;
        public float radius = 2f;
        public float damageBase;
        public float damageScale;
        public bool scaleWithPowerUpStat;
        public PowerUpStatID powerUpStatID;
        public float offsetHeight = 0.15f;
        [SerializeField] GameObject explosionVFX;
        [SerializeField] private GameObject castingEntityPrefab;

        /// <summary>
        /// Cached converted prefab, shared by every block handled through this asset instance; it
        /// stays Entity.Null until the first block.
        /// </summary>
        private Entity _castingEntity;
        private ColliderCachetor _colliderCachetor = new ColliderCachetor();
        public override void OnBlockDamage(ICharacterStatProvider statProvider, IWeaponStatProvider weaponStatProvider,
            ICharacterActor characterActor, InstancedItem instancedItem)
        {
            Vector3 pos = statProvider.HeroPosition;
            
            // show hit vfx (top)
            GameObject hitVFX = Instantiate(explosionVFX, null);
            hitVFX.transform.position = new Vector3(pos.x, offsetHeight, pos.z);
            // Angle in degrees from the hero to the damage position on the XZ plane. It is negated
            // because positive yaw in Euler turns +X toward -Z; for example, damage straight along
            // +Z gives 90°, applied as -90° yaw.
            float rotAngle = Mathf.Atan2(statProvider.DamagePosition.z - pos.z,
                                    statProvider.DamagePosition.x - pos.x) * 180f / Mathf.PI;
            Quaternion rotation = Quaternion.Euler(new Vector3(0, -rotAngle, 0));
            hitVFX.transform.localRotation = rotation;
            // The VFX object is removed after a fixed 2 seconds, independent of lifeTime.
            Destroy(hitVFX, 2f);

            // calculate damage
            float damage = damageBase;
            if (scaleWithPowerUpStat)
            {
                // Negative stat values count as 0. For example, base 10, stat 5 and scale 2 give
                // 20 damage.
                damage += Mathf.Max(0f, statProvider.CharacterStat.GetStatByID(powerUpStatID)) * damageScale;
            }
            
            // create casting entity
            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

            Entity castingEntity;
            // Conversion happens only on the first call; later calls just instantiate copies of
            // the cached entity.
            if (_castingEntity == Entity.Null)
            {
                var propProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
                _castingEntity = 
                    propProvider.ConvertEntity(castingEntityPrefab);
            }

            castingEntity = entityManager.Instantiate(_castingEntity);

            AttackComponent attackComponent = new AttackComponent
            {
                weapon = ItemID.None,
                itemInstanceID = 0,
                impactType = ImpactType.Strong,
                alwayPassthrough = true,
                passthroughCount = 0,
                manually = true,
            };
            attackComponent.damage = damage;
            attackComponent.force = 10f;
            // Knockback is pushed from a point three times offsetHeight above the hero's position.
            attackComponent.forceOrigin = pos + new Vector3(0, offsetHeight * 3, 0);
            
            entityManager.SetComponentData(castingEntity, attackComponent);
            entityManager.SetComponentData(castingEntity, new Translation {Value = pos});
            entityManager.SetComponentData(castingEntity, new Rotation {Value = rotation});
            // With the default lifeTime of 0.2, lifetime is 3.7 while totalLifetime stays 0.2.
            entityManager.SetComponentData(castingEntity, new LifeTimeComponent
            {
                lifetime = lifeTime + 3.5f,
                totalLifetime = lifeTime,
                keepAlive = false
            });
            
            // The cylinder collider is sized to radius on the new instance after its data has been
            // set.
            _colliderCachetor.UpdateCylinderCollider(entityManager, castingEntity, radius);
        }
    }
}
