/*
 * Turns a weapon's hits into area explosions. Each explosion is made of three parts: an attack
 * entity with a cylinder collider sized by the AoE stat, a pooled visual effect scaled to match
 * it, and a throttled sound. Setup must run first. It builds the template entity, computes the
 * effect scale and, when explodeOnCleanDistance is set, subscribes to ProjectileSystem's
 * clean-distance event so projectiles that reach their clean distance also explode. Shutdown
 * removes that subscription. Subclasses override HandleExplosion and CreatAttackComponent and
 * reuse the two spawn methods, passing their own positioning settings.
 */
using UnityEngine;
using VContainer;
using Unity.Entities;

using Unity.Mathematics;
using Unity.Transforms;

namespace NORDEVEX
{
    public class OnImpactBehavior : RangedWeaponBehavior
    {
        [SerializeField] protected bool debug;
        [SerializeField] private AudioBundle explosionAudioBundle;
        [SerializeField] protected float damageExplosionScale = 1.5f;
        [SerializeField] private float lifeTimeExplosion = 0.25f;
        [SerializeField] protected GameObject explosionPrefab;
        [SerializeField] private bool pinYExplosion = true;
        [SerializeField] private float pinYPositionFX = 1f;
        [SerializeField] private float scaleFxMatchingEntity = 1f;
        [SerializeField] protected float scaleEntityExplosion = 1f;

        [SerializeField] private GameObject castingEntityPrefab;
        [SerializeField] private float pinYPositionEntity = 0;

        [SerializeField] private bool offsetYExplosion;
        [SerializeField] private float offsetYPositionEntity;
        [SerializeField] private float offsetYPositionFX;

        [SerializeField] private bool customDurationFX;
        [SerializeField] private float customDurationFXLength = 0.25f;
        [SerializeField] private bool explodeOnCleanDistance = true;

        [SerializeField] protected bool useFxDirection;
        [SerializeField] private float forwardDistance = 0.65f;
        [SerializeField] private Vector3 offsetFXEuler;
        [SerializeField] private bool useFxForward;
        [SerializeField] private float distanceFxForward;

        [Header("Attack Config")] [SerializeField]
        private bool handleClearMode;

        [SerializeField] private bool changeImpactOnLastHit;
        [SerializeField] private ImpactType secondImpact;
        [SerializeField] private bool explosionDiscardEntityTriggerProc;

        [Inject] protected IEntityPropProvider _entityPropProvider;
        [Inject] protected ISoundPlayer _soundPlayer;
        private Entity attackEntity;


        /// <summary>
        /// Static, so one collider cache is shared by every instance of this behavior and its
        /// subclasses.
        /// </summary>
        private static readonly ColliderCachetor _colliderCachetor = new ();
        /// <summary>
        /// Caches the effect's particle duration per instance after the first read.
        /// </summary>
        private bool _extracted;
        private float _extractedDuration;
        /// <summary>
        /// The effect scale per unit of AoE radius. It is the multiplier times the prefab's local X
        /// scale. For example 1 × 2 gives 2, and an AoE of 3 then gives an effect scale of 6.
        /// </summary>
        private float scaleFX;
        protected EntityManager entityManager;

        public override void Setup(StandardRangedWeapon rangedWeaponBehavior)
        {
            base.Setup(rangedWeaponBehavior);

            attackEntity = _entityPropProvider.ConvertEntity(castingEntityPrefab);
            scaleFX = scaleFxMatchingEntity * castingEntityPrefab.transform.localScale.x;
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            
            if (explodeOnCleanDistance)
            {
                ProjectileSystem projectileSystem =  World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<ProjectileSystem>();
                if (projectileSystem != null)
                {
                    // The handler filters by item instance, because the event is raised for
                    // projectiles of every weapon.
                    projectileSystem.OnCleanDistanceEvent += HandleOutOfRangeExplosion;
                }
            }
        }

        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            attackComponent.changeLogicPassthrough = true;
            if (changeImpactOnLastHit) {
                attackComponent.changeImpactOnLastHit = true;
                attackComponent.secondImpact = secondImpact;
            }
        }

        public override void PostProcessProjectileComponent(ref ProjectileComponent projectileCom)
        {
            if (explodeOnCleanDistance)
            {
                projectileCom.cleanMode = ProjectileCleanMode.EXPLOSION;
            }

            // Checked second, so Clear overrides EXPLOSION when both flags are on. It also turns
            // the trail off.
            if (handleClearMode)
            {
                projectileCom.cleanMode = ProjectileCleanMode.Clear;
                projectileCom.particleKeepTrail = ProjectileParticleKeepTrail.DISABLE;
            }
        }
        
        private void HandleOutOfRangeExplosion(ProjectileSystem.CleanDistanceEventData cleanDistanceEventData)
        {
            if (cleanDistanceEventData.itemInstanceID == rangedWeapon.InstancedItem.InstanceID)
            {
                HandleExplosion(cleanDistanceEventData.entityPosition,
                    cleanDistanceEventData.projectileDirection,
                    Entity.Null);
            }
        }

        
        /// <summary>
        /// Spawns the damage entity first because its out AoE radius sizes the effect.
        /// </summary>
        protected virtual void HandleExplosion(Vector3 position, Vector3 direction, Entity entityTriggerProc,
            bool isFirstImpact = true)
        {
            if (debug)
            {
                Debug.Log($"Cannon is exploded", gameObject);
            }
            SpawnExplosionEntity(position, direction,
                useFxDirection, pinYExplosion,
                offsetYExplosion, pinYPositionEntity, offsetYPositionEntity, forwardDistance, entityTriggerProc, out float aoe);
            SpawnExplosionFX(explosionPrefab, position, direction, aoe,
                pinYExplosion, offsetYExplosion, pinYPositionFX, offsetYPositionFX, offsetFXEuler, useFxForward, distanceFxForward);

            PlayExplosionSFX();
        }
        public override void ProcOnHit(ProcPoint procPoint)
        {
            base.ProcOnHit(procPoint);
            HandleExplosion(procPoint.position, procPoint.direction, procPoint.enProc);
        }


        /// <summary>
        /// The parameters shadow the same-named fields, so the caller's values are used. This lets
        /// subclasses pass their own positioning settings.
        /// </summary>
        protected virtual void SpawnExplosionEntity(Vector3 hitPos, Vector3 direction, 
            bool useFxDirection, bool pinYExplosion, 
            bool offsetYExplosion, float pinYPositionEntity,
            float offsetYPositionEntity, float forwardDistance, Entity entityTriggerProc, out float aoeRadius,
            bool firstImpacted = false)
        {
            // Without FX direction the entity faces straight up and gets no forward shift.
            direction = useFxDirection ? direction : Vector3.up;
            
            if (debug)
            {
                Debug.Log($"Enemy's hit position: {hitPos}");
            }

            Entity instance = entityManager.Instantiate(attackEntity);
            var weaponStatProvider = rangedWeapon.WeaponStatProvider;
            var weaponData = rangedWeapon.WeaponData;
            var instancedItem = rangedWeapon.InstancedItem;

            // Pinning replaces the height and the offset is then added to it. For example, pin 0
            // with offset 0.5 gives y = 0.5.
            if (pinYExplosion) {
               hitPos.y = pinYPositionEntity;
            }

            if (offsetYExplosion)
            {
               hitPos.y += offsetYPositionEntity;
            }

            entityManager.SetComponentData(instance,
               new Translation
               {
                  Value = (float3)(hitPos + (useFxDirection ? forwardDistance * direction : Vector3.zero)),
               });
            // Rotation is skipped when any direction component is NaN, leaving the prefab's own
            // rotation.
            if (!math.any(math.isnan((float3)direction))) {
               entityManager.SetComponentData(instance,
                  new Rotation { Value = Quaternion.LookRotation(direction, Vector3.up) });
            }

            // forceOrigin is built from the adjusted hit position, without the forward shift.
            CreatAttackComponent(weaponData, weaponStatProvider, instancedItem, hitPos, out AttackComponent atkCom, firstImpacted);

            PostProcessAttack(ref atkCom, entityTriggerProc);
            entityManager.SetComponentData(instance, atkCom);
            entityManager.SetComponentData(instance,
               new LifeTimeComponent { lifetime = lifeTimeExplosion, totalLifetime = lifeTimeExplosion, keepAlive = false });

            // For example, an AoE stat of 2 × scaleEntityExplosion 1.5 gives a collider radius of
            // 3. The same value is returned to size the effect.
            aoeRadius = weaponStatProvider.GetWeaponAreaOfEffect(weaponData,
               instancedItem.Rarity, instancedItem) * scaleEntityExplosion;
            if (debug)
            {
               Debug.Log($"Aoe radius: {aoeRadius}");
            }
            _colliderCachetor.UpdateCylinderCollider(entityManager, instance, aoeRadius);
        }

        protected virtual void SpawnExplosionFX(GameObject explosionPrefab, Vector3 hitPos, Vector3 direction,float aoeRadius, 
            bool pinYExplosion, bool offsetYExplosion, float pinYPositionFX,
            float offsetYPositionFX, Vector3 offsetFXEuler, bool useFxForward, float distanceFxForward)
        {
            // Retrieved at the raw hit point, then moved to the pinned and offset height.
            GameObject expPrefab = PoolManager.GetPool(explosionPrefab)
                .RetrieveObject(hitPos, Quaternion.identity);

            if (pinYExplosion) {
                hitPos.y = pinYPositionFX;
            }

            if (offsetYExplosion)
            {
                hitPos.y += offsetYPositionFX;
            }

            expPrefab.transform.position = hitPos;

            expPrefab.transform.localScale = Vector3.one * (scaleFX * aoeRadius);

            // Holds the effect's final forward, including the Euler offset. It stays null when no
            // rotation was applied, and that also blocks the forward shift.
            Vector3? directionRot = null;
            if (!math.any(math.isnan((float3)direction))){
               expPrefab.transform.rotation = Quaternion.LookRotation(direction, Vector3.up) *
                                              Quaternion.Euler(offsetFXEuler);
               directionRot = expPrefab.transform.rotation * Vector3.forward;
            }

            if (useFxForward && directionRot != null)
            {
               expPrefab.transform.position += directionRot.Value * distanceFxForward;
            }

            // The effect returns to the pool after the particle duration, or after the fixed
            // custom length.
            DelayedPoolManager.Instance.AddToPoolLater(expPrefab, ExtractDuration(expPrefab));
        }

        /*
         * we need to extract the ParticleSystem first to get the animation length
         * we extract the duration if only the first time create the animation duration because 
         * the duration is fixed
         */
        private float ExtractDuration(GameObject expObj)
        {
            // Only the first effect passed in is measured. Later calls reuse that duration
            // whichever prefab they pass.
            if (!customDurationFX)
            {
                if (!_extracted)
                {
                    _extractedDuration = expObj.GetMainParticleDuration();
                    _extracted = true;
                }

                return _extractedDuration;
            }

            return customDurationFXLength;
        }
        
        protected void PlayExplosionSFX()
        {
            if (explosionAudioBundle)
            {
               // Null-conditional, so nothing plays when no sound player was injected.
               _soundPlayer?.PlayThrottledSFXSound(explosionAudioBundle);
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
            if (explodeOnCleanDistance)
            {
                // GetExistingSystem does not create the system if it is already gone.
                var projectileSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<ProjectileSystem>();
                if (projectileSystem != null)
                {
                    projectileSystem.OnCleanDistanceEvent -= HandleOutOfRangeExplosion;
                }
            }
        }

        /// <summary>
        /// isFirstImpact is unused here. Damage is the base damage times damageExplosionScale, for
        /// example 10 × 1.5 = 15. Pass-through and multihit let one explosion strike every target
        /// in its area.
        /// </summary>
        protected virtual void CreatAttackComponent(InventoryWeaponData weaponData, IWeaponStatProvider statProvider, InstancedItem instancedItem, 
            Vector3 spawnPos, out AttackComponent attackComponent, bool isFirstImpact = false)
        {
            attackComponent = new AttackComponent
            {
                weapon = weaponData.ItemID,
                itemInstanceID = instancedItem.InstanceID,
                impactType = ImpactType.ONE_P_Z,
                alwayPassthrough = true,
                passthroughCount = 0,
                manually = true,
                damage = statProvider.GetWeaponDamage(weaponData, instancedItem.Rarity,instancedItem) * damageExplosionScale,
                force = statProvider.GetWeaponKnockback(weaponData, instancedItem.Rarity),
                forceOrigin = spawnPos.ToPinnedY(),
                critChance = statProvider.GetWeaponCritChance(weaponData, instancedItem.Rarity,instancedItem),
                critModifier = statProvider.GetWeaponCritModifier(weaponData, instancedItem.Rarity,instancedItem),
                multihit = true, hasProc = false,
            };
            
            PostprocessBehaviorAttackComponent(ref attackComponent);
        }

        private void PostProcessAttack(ref AttackComponent attackComponent, Entity entityTriggerProc)
        {
            // Marks the attack only when the flag is on and a real triggering entity exists.
            if (explosionDiscardEntityTriggerProc && entityTriggerProc != Entity.Null)
            {
                attackComponent.useDiscardAtk = true;
                attackComponent.enProc = entityTriggerProc;
            }
        }
    }
}
