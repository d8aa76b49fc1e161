/*
 * Fires an arcing alchemy flask for a ranged weapon and turns each landing into an explosion plus
 * a lingering poison cloud. SpawnProjectile creates two ECS entities per shot: a physics-driven
 * bullet, and a projectile that follows it. It records the pair in _hashMapAlchemies. When
 * ProjectileSystem reports a ground hit for this weapon's item instance, HandleBullet spins the
 * bullet and queues a DelayActionAlchemyLauncher. Update counts that down to start blinking, then
 * spawn the explosion and cloud, then destroy the pair. Cloud entities and their pooled particle
 * systems are aged each frame in Update. Setup must run first, and Shutdown unsubscribes and
 * destroys or releases everything still tracked.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public class AlchemyLauncherBehavior : RangedWeaponBehavior
    {

        #region Data

        /// <summary>
        /// Per-axis range for the random angular velocity given to a landed bullet. c0 holds the
        /// minimums and c1 the maximums, so the defaults give x and z in 20..25 and y in -5..5.
        /// </summary>
        [SerializeField] private Unity.Mathematics.float3x2 angularVelocityAfterHitGround = new Unity.Mathematics.float3x2(new float3(20, -5, 20), new float3(25, 5, 25));
        [SerializeField] private float dampingAngular = 1f;
        /// <summary>
        /// Start damping and gravity are written straight into the bullet's physics components at
        /// spawn. The end values and the two durations go into GravityAndDampingModifierComponent.
        /// </summary>
        [SerializeField] private float startLinearDamping = 1.3f;
        [SerializeField] private float endLinearDamping = 1.3f;
        [SerializeField] private float durationDamping = 0.3f;
        [SerializeField] private float startGravityFactor = 6f;
        [SerializeField] private float endGravityFactor = 2f;
        [SerializeField] private float durationGravityModify = 0.3f;
        [SerializeField] private float startYPosModifyPhysics = 1f;
        /// <summary>
        /// Filter value passed to ColliderCachetor.ChangeCapsuleColliderFilter on the landed
        /// bullet. The blob returned by that call is disposed when the pair is destroyed.
        /// </summary>
        [SerializeField] private int surroundColliderMask = 9;
        /// <summary>
        /// Seconds from landing until blinking is enabled. The explosion fires this plus
        /// durationBlinkEmission after landing, so 1 + 0.5 = 1.5 seconds with the defaults.
        /// </summary>
        [SerializeField] private float delayBeforeBlinkEmission = 1f;
        [SerializeField] private float durationBlinkEmission = 0.5f;
        [SerializeField] private int blinkCount = 7;
        [SerializeField] private float endEmissionValue = 1f;
        [SerializeField] private float distanceMuzzle = 0.5f;
        /// <summary>
        /// Only affects what CustomMinRangeWeapon reports; when off, that method returns 0.
        /// </summary>
        [SerializeField] private bool useMinRangeWeapon = true;
        [SerializeField] private float minRangeWeapon = 2.5f;
        /// <summary>
        /// When on, SpawnProjectile rescales the flattened throw vector to the clamped range.
        /// Without it the clamped range still drives the curves, but the vector keeps its real
        /// length.
        /// </summary>
        [SerializeField] private bool useMinRangeDistance = true;
        [SerializeField] private float minRangeDistance = 2.5f;
        /// <summary>
        /// Pinning replaces the spawn height with a fixed Y. Offsets only apply when pinning is
        /// off.
        /// </summary>
        [SerializeField] private bool usePinYExplosion = true;
        /// <summary>
        /// Multiplied by the explosion prefab's localScale.x in Setup to give scaleFXExplosion.
        /// </summary>
        [SerializeField] private float scaleExplosionFxMatchingEntity = 1f;
        [SerializeField] private float scaleEntityExplosion = 1f;
        [SerializeField] private float lifeTimeExplosionEntity = 0.25f;
        [SerializeField] private float lifeTimeExplosionFX = 0.8f;
        /// <summary>
        /// Becomes the cloud attack's duration, as the cloud attack is flagged multihit.
        /// </summary>
        [SerializeField] private float multiHitAtkDuration = 0.25f;
        [SerializeField] private ShakeType poisionCloudShakeType = ShakeType.Slam;
        [SerializeField] private bool usePinYPoisionCloud = true;
        [SerializeField] private bool useOffsetYPoisionCloud = true;
        [SerializeField] private float scalePoisionCloudFxMatchingEntity = 1f;
        [SerializeField] private float scaleEntityPoisionCloud = 1f;
        /// <summary>
        /// Seconds a cloud's particle object is kept after its entity is destroyed. This gives the
        /// particles time to wind down before the object is released to the pool.
        /// </summary>
        [SerializeField] private float timePoisionToPool = 0.7f;
        /// <summary>
        /// Chooses how a cloud's particles are stopped and restarted. See CleanPoisionCloudFX and
        /// ResetPoisionCloudFX.
        /// </summary>
        [SerializeField] private PositionCloudClearParticle positionCloudClearParticle = PositionCloudClearParticle.Looping;
        [SerializeField] private float poolPoistionCloudSimulationSpeed = 5f;
        [SerializeField] private bool animatePoistionCloud = true;
        
        /// <summary>
        /// Pending landing timers, one per bullet that hit the ground. Update ticks them and
        /// removes each one once its explosion callbacks have run.
        /// </summary>
        [NonSerialized] private List<DelayActionAlchemyLauncher> _spawnExplosionActions = new List<DelayActionAlchemyLauncher>();
        [NonSerialized] private ColliderCachetor _colliderCachetor = new ColliderCachetor();
        /// <summary>
        /// Maps each spawned projectile entity to its bullet entity, so Shutdown can destroy pairs
        /// that never landed or finished. The capacity of 100 is only an initial size.
        /// </summary>
        [NonSerialized] private Dictionary<Entity, Entity> _hashMapAlchemies = new Dictionary<Entity, Entity>(100);
        /// <summary>
        /// Live poison clouds. Each entry passes through an active phase and then a release
        /// countdown in Update.
        /// </summary>
        private List<AlchemyPoisionCloudData> _alchemyPoisionCloudDatas = new List<AlchemyPoisionCloudData>();

        private enum PositionCloudClearParticle
        {
            SimulationSpeed = 0,
            Looping = 1
        }

        /// <summary>
        /// Per-cloud state. lifetime counts down the active phase, and timeToPool counts down the
        /// wait before the particle object is released. timerAnimation drives the scale and
        /// simulation-speed curves.
        /// </summary>
        private class AlchemyPoisionCloudData
        {
            public ParticleSystem vfx;
            public Entity entity;
            public float totalLifetime;
            public float lifetime;
            public bool triggerDelayedPoisionToPool;
            public float timeToPool;
            public bool enableAnimation;
            public float timerAnimation;
            public float targetLocalScale;
            /// <summary>
            /// In Looping mode only looping is turned off, so the current particles play out. In
            /// the other mode the simulation is sped up and emission is disabled instead.
            /// </summary>
            public void CleanPoisionCloudFX(float targetSimulationSpeed = 5f, bool resetLooping = true)
            {
                ParticleSystem.MainModule main = vfx.main;
                if (resetLooping)
                {
                    main.loop = false;    
                }
                else
                {
                    main.simulationSpeed = targetSimulationSpeed;
                    ParticleSystem.EmissionModule emission = vfx.emission;
                    emission.enabled = false;    
                }
                
            }
            
            /// <summary>
            /// Mirror of CleanPoisionCloudFX. It restores looping, or re-enables emission, and sets
            /// the simulation speed in both modes. This is needed because pooled objects keep the
            /// settings of their last use.
            /// </summary>
            public void ResetPoisionCloudFX(float startSimulationSpeed = 15f, bool resetLooping = true)
            {
                ParticleSystem.MainModule main = vfx.main;
                if (resetLooping)
                {
                    main.loop = true;
                    main.simulationSpeed = startSimulationSpeed;
                }
                else
                {
                    main.simulationSpeed = startSimulationSpeed;
                    ParticleSystem.EmissionModule emission = vfx.emission;
                    emission.enabled = true;    
                }
                
            }
        }

        #endregion

        #region Inspector

        [SerializeField] private bool debug = false;

        /// <summary>
        /// Decides whether and how StatusEffectConfiguration attaches a status-effect proc to an
        /// attack.
        /// </summary>
        [SerializeField] private ProcConfiguration _procConfiguration;
        [SerializeField] private AlchemyData alchemyData;
        [SerializeField] private InterporlationEases linearDampingEase;
        [SerializeField] private InterporlationEases gravityEase;

        
        /// <summary>
        /// The throw distance is normalised over rangeMinMaxRemap. That 0..1 value is fed to
        /// yVelocityCurve and scaleXZVelocityCurve, whose outputs are remapped by the two MinMax
        /// vectors.
        /// </summary>
        [SerializeField] private AnimationCurve yVelocityCurve;
        [SerializeField] private Vector2 yVelocityMinMaxRemap;
        [SerializeField] private Vector2 rangeMinMaxRemap;
        [SerializeField] private AnimationCurve scaleXZVelocityCurve;
        [SerializeField] private Vector2 xzVelocityMinMaxScaleRemap;
        /// <summary>
        /// Both ends of the throw are flattened to this height before measuring, so the aim vector
        /// is purely horizontal.
        /// </summary>
        [SerializeField] private float targetPosY;
        [SerializeField] private InterporlationEases blinkEase;
        [SerializeField] private float startEmissionValue;
        [SerializeField] private MuzzleID muzzleID;

        /// <summary>
        /// Prefabs converted to entities in Setup, plus the pooled effect objects and the explosion
        /// sound used when a flask goes off.
        /// </summary>
        [Serializable]
        public class AlchemyData
        {
            public GameObject bulletAchemyPrefab;
            
            public GameObject explosionEntityPrefab;
            public GameObject projectileEntityPrefab;
            public GameObject posionCloudEntityPrefab;
            
            public GameObject explosionPrefabFX;
            public GameObject posionCloudPrefabFX;
            public AudioBundle explosionAudioBundle;
        }
        
        [SerializeField] private ImpactType explosionImpactType;
        [SerializeField] private ShakeType explosionShakeType;
        [SerializeField] private bool useOffsetExplosion;
        [SerializeField] private float offsetYExplosionFX;
        [SerializeField] private float offsetYExplosionEntity;
        [SerializeField] private float pinYExplosionFX;
        [SerializeField] private float pinYExplosionEntity;
        [SerializeField] private bool explosionHasStatus = false;
        
        [SerializeField] private ImpactType poisionCloudImpactType;
        [SerializeField] private float pinYPoisionCloudFX;
        [SerializeField] private float pinYPoisionCloudEntity;
        [SerializeField] private float offsetYPoisionCloudFX;
        [SerializeField] private float offsetYPoisionCloudEntity;
        [SerializeField] private float durationAnimation;
        [SerializeField] private AnimationCurve scaleCurve;
        /// <summary>
        /// Evaluated over the cloud's grow animation. Its 0..1 output is remapped to
        /// remapCurveSimulationSpeed, whose x value is also the starting speed given in
        /// ResetPoisionCloudFX.
        /// </summary>
        [SerializeField] private AnimationCurve simulationSpeedCuver;
        [SerializeField] private Vector2 remapCurveSimulationSpeed;

        #endregion
        [Inject] private ISoundPlayer _soundPlayer;
        [Inject] private IEntityPropProvider _entityPropProvider;

        /// <summary>
        /// Entity templates converted once in Setup. Every shot and blast instantiates a copy of
        /// these.
        /// </summary>
        private EntityManager entityManager;
        private Entity bulletEntity;
        private Entity explosionEntity;
        private Entity projectileEntity;
        private Entity poisionCloudEntity;
        private AlchemyLauncherController _rangedWeaponController;
        private TaskMasterSystem _taskMasterSystem;
        
        /// <summary>
        /// Explosion prefab scale already multiplied in. Each spawn only has to multiply by the
        /// area-of-effect scale.
        /// </summary>
        private float scaleFXExplosion;
        private float scaleFXPoisionCloud;
        
        /// <summary>
        /// Must run before any shot. It converts the four prefabs, caches the EntityManager and
        /// systems, and subscribes to ground hits. Shutdown removes that subscription.
        /// </summary>
        public override void Setup(StandardRangedWeapon rangedWeapon)
        {
            base.Setup(rangedWeapon);
            bulletEntity = _entityPropProvider.ConvertEntity(alchemyData.bulletAchemyPrefab);
            projectileEntity = _entityPropProvider.ConvertEntity(alchemyData.projectileEntityPrefab);
            explosionEntity = _entityPropProvider.ConvertEntity(alchemyData.explosionEntityPrefab);
            poisionCloudEntity = _entityPropProvider.ConvertEntity(alchemyData.posionCloudEntityPrefab);
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            // A controller of any other type leaves this null.
            _rangedWeaponController = rangedWeapon.RangedWeaponController as AlchemyLauncherController;

            var projectileSystem = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<ProjectileSystem>();
            if (projectileSystem != null)
            {
                projectileSystem.OnHitGroundPhysicsEvent += HandleBulletHitGround;
            }
            _taskMasterSystem = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<TaskMasterSystem>();
            // Uses only the x component of the prefab's local scale, since the effect is scaled
            // uniformly.
            scaleFXExplosion = scaleExplosionFxMatchingEntity * alchemyData.explosionEntityPrefab.transform.localScale.x ;
            scaleFXPoisionCloud = scalePoisionCloudFxMatchingEntity * alchemyData.posionCloudEntityPrefab.transform.localScale.x;
        }
        
        /// <summary>
        /// ProjectileSystem raises this for every projectile. Only hits whose item instance ID
        /// matches this weapon's item are handled here.
        /// </summary>
        private void HandleBulletHitGround(ProjectileSystem.HitGroundPhysicsEventData hitGroundPhysicsEventData)
        {
            if (hitGroundPhysicsEventData.itemInstanceID == rangedWeapon.InstancedItem.InstanceID)
            {
                HandleBullet(hitGroundPhysicsEventData.projectilePosition, hitGroundPhysicsEventData.projectileEntity);
            }
        }

        /// <summary>
        /// projectileEntity is the follower entity. Its FollowerComponent points at the physics
        /// bullet, and that bullet is the one that gets spun and has its collider filter changed.
        /// </summary>
        private void HandleBullet(float3 projectilePosition, Entity projectileEntity)
        {
            // Stays default when the bullet has no PhysicsCollider. The IsCreated check before
            // Dispose relies on that.
            BlobAssetReference<Unity.Physics.Collider> blobAssetReference = default;
            if (entityManager.HasComponent<FollowerComponent>(projectileEntity))
            {
                Entity followEntity = entityManager.GetComponentData<FollowerComponent>(projectileEntity).entity;
                if (entityManager.HasComponent<GravityAndDampingModifierComponent>(followEntity))
                {
                    GravityAndDampingModifierComponent gravityAndDampingModifierComponent = entityManager.GetComponentData<GravityAndDampingModifierComponent>(followEntity);
                    // Stops the modifier from steering the bullet's rotation, so the random spin
                    // set below is not overridden.
                    gravityAndDampingModifierComponent.disableModifyRotation = true;
                    entityManager.SetComponentData(followEntity, gravityAndDampingModifierComponent);
                }
                if (entityManager.HasComponent<PhysicsCollider>(followEntity))
                {
                    blobAssetReference = ColliderCachetor.ChangeCapsuleColliderFilter(ref entityManager, followEntity, surroundColliderMask);
                }
                if (entityManager.HasComponent<PhysicsVelocity>(followEntity))
                {
                    PhysicsVelocity physicsVelocity = entityManager.GetComponentData<PhysicsVelocity>(followEntity);
                    // Each axis is drawn independently between c0 and c1. With the defaults, for
                    // example, the result could be (22.1, -3.4, 24.0).
                    physicsVelocity.Angular = new float3(Random.Range(angularVelocityAfterHitGround.c0.x, angularVelocityAfterHitGround.c1.x), Random.Range(angularVelocityAfterHitGround.c0.y, angularVelocityAfterHitGround.c1.y),  Random.Range(angularVelocityAfterHitGround.c0.z, angularVelocityAfterHitGround.c1.z));
                    entityManager.SetComponentData(followEntity, physicsVelocity);
                }
            }
            // Receives the two delays, 1 and 1.5 seconds with the defaults, plus three callbacks.
            // The callbacks enable blinking, spawn the explosion and cloud at the projectile's
            // current position, and destroy the pair. Each callback only hands its work to
            // _taskMasterSystem.AddUpdateCallback.
            _spawnExplosionActions.Add(new DelayActionAlchemyLauncher(delayBeforeBlinkEmission, delayBeforeBlinkEmission + durationBlinkEmission, () =>
            {
                _taskMasterSystem.AddUpdateCallback(() =>
                {
                    // The projectile may already be gone, for example destroyed by Shutdown, so
                    // every queued step checks its components first.
                    if (!entityManager.HasComponent<EmissionBlinkComponent>(projectileEntity))
                    {
                        return;
                    }
                    EmissionBlinkComponent emissionBlinkComponent = entityManager.GetComponentData<EmissionBlinkComponent>(projectileEntity);
                    emissionBlinkComponent.enable = true;
                    entityManager.SetComponentData(projectileEntity, emissionBlinkComponent);
                });
            },
                () =>   
                {
                    _taskMasterSystem.AddUpdateCallback(() =>
                    {
                        if (!entityManager.HasComponent<Translation>(projectileEntity))
                        {
                            return;
                        }
                        // Reads the follower's position at detonation time rather than the hit
                        // position, because the bullet keeps rolling after it lands.
                        float3 projectilePos = entityManager.GetComponentData<Translation>(projectileEntity).Value;
                        SpawnExplosion(projectilePos);
                        SpawnPoisionCloud(projectilePos);
                    });
                },   
                () =>
                    {
                        _taskMasterSystem.AddUpdateCallback(() =>
                        {
                            // Without the follower component the callback returns before
                            // destroying anything, disposing the blob or removing the map entry.
                            if (!entityManager.HasComponent<FollowerComponent>(projectileEntity))
                            {
                                return;
                            }
                            Entity followEntity = entityManager.GetComponentData<FollowerComponent>(projectileEntity).entity;
                            if (entityManager.Exists(projectileEntity))
                            {
                                entityManager.DestroyEntity(projectileEntity);
                            }
                            if (entityManager.Exists(followEntity))
                            {
                                entityManager.DestroyEntity(followEntity);
                            }
                            // The blob returned by ChangeCapsuleColliderFilter is owned here. It
                            // is released only once the bullet that used it is destroyed.
                            if (blobAssetReference.IsCreated)
                            {
                                blobAssetReference.Dispose();
                            }

                            // Removes the pair so Shutdown does not try to destroy it again.
                            if (_hashMapAlchemies.ContainsKey(projectileEntity))
                            {
                                _hashMapAlchemies.Remove(projectileEntity);
                            }
                        });
                    }
            ));
        }

        /// <summary>
        /// Creates a short-lived damaging entity with a cylinder collider sized by area of effect.
        /// It then shows a pooled effect at a separately adjusted height and plays the explosion
        /// sound.
        /// </summary>
        private void SpawnExplosion(float3 position)
        {
            // Kept because position is overwritten for the entity height. The effect height is
            // worked out again from this copy.
            float3 forBulletOriginPos = position;
            Entity explosionSpawnedEntity = entityManager.Instantiate(explosionEntity);

            IWeaponStatProvider weaponStatProvider = rangedWeapon.WeaponStatProvider;
            InventoryWeaponData weaponData = rangedWeapon.WeaponData;
            InstancedItem instancedItem = rangedWeapon.InstancedItem;

            // Pinning wins over offsetting. For the entity, the offset is added only when
            // useOffsetExplosion is set.
            if (usePinYExplosion)
            {
                position.y = pinYExplosionEntity;
            }
            else
            {
                if (useOffsetExplosion)
                {
                    position.y += offsetYExplosionEntity;
                }
            }

            entityManager.SetComponentData(explosionSpawnedEntity, new Translation
            {
                Value = position
            });
            entityManager.SetComponentData(explosionSpawnedEntity, new Rotation
            {
                Value = Quaternion.identity
            });
            
            // Damage, knockback and crit values come from the weapon stat provider for the item's
            // rarity. A passthroughCount of 100000 lets the blast reach any number of targets.
            AttackComponent attackComponent = new AttackComponent
            {
                weapon = weaponData.ItemID,
                itemInstanceID = instancedItem.InstanceID,
                shakeType = explosionShakeType,
                impactType = explosionImpactType,
                alwayPassthrough = false,
                passthroughCount = 100000,
                manually = true,
                damage = weaponStatProvider.GetWeaponDamage(weaponData, instancedItem.Rarity, instancedItem),
                force = weaponStatProvider.GetWeaponKnockback(weaponData, instancedItem.Rarity),
                forceOrigin = position.toPinnedY(),
                critChance = weaponStatProvider.GetWeaponCritChance(weaponData, instancedItem.Rarity, instancedItem),
                critModifier = weaponStatProvider.GetWeaponCritModifier(weaponData, instancedItem.Rarity, instancedItem),
                multihit = false
            };

            // Status effects are optional on the explosion. The poison cloud always calls
            // StatusEffectConfiguration.
            if (explosionHasStatus)
            {
                StatusEffectConfiguration(ref attackComponent);
            }
            
            // Runs after the proc data is set, so the post-processing sees the final component.
            PostprocessBehaviorAttackComponent(ref attackComponent);
            entityManager.SetComponentData(explosionSpawnedEntity, attackComponent);
            
            // keepAlive is false and lifetime equals totalLifetime, so the blast lasts
            // lifeTimeExplosionEntity seconds, 0.25 by default.
            entityManager.SetComponentData(explosionSpawnedEntity, new LifeTimeComponent
            {
                lifetime = lifeTimeExplosionEntity,
                totalLifetime = lifeTimeExplosionEntity,
                keepAlive = false
            });
            
            float areaOfEffect = weaponStatProvider.GetWeaponAreaOfEffect(weaponData, instancedItem.Rarity, instancedItem);
            
            // The same value scales both the collider and the effect. For example, with area of
            // effect 3, scaleEntityExplosion 1, factor 1 and prefab scale x 2, the collider scale
            // is 3 and the effect scale is 2 × 3 = 6.
            float scaleEntity = areaOfEffect * scaleEntityExplosion;
            _colliderCachetor.UpdateCylinderCollider(entityManager, explosionSpawnedEntity, scaleEntity);

            //FX
            position = forBulletOriginPos;
            // Unlike the entity height, the effect offset here is added whenever pinning is off,
            // regardless of useOffsetExplosion.
            if (usePinYExplosion)
            {
                position.y = pinYExplosionFX;
            }
            else
            {
                position.y += offsetYExplosionFX;
            }
            GameObject vfx = PoolManager.GetPool(alchemyData.explosionPrefabFX)
                .RetrieveObject(position, Quaternion.identity);
            vfx.transform.localScale = Vector3.one * (scaleFXExplosion * scaleEntity);
            // Returns the effect object to its pool after lifeTimeExplosionFX seconds, 0.8 by
            // default.
            DelayedPoolManager.Instance.AddToPoolLater(vfx, lifeTimeExplosionFX);
            // The sound is optional. The null-conditional call also tolerates a missing sound
            // player.
            if (alchemyData.explosionAudioBundle)
            {
                _soundPlayer?.PlayThrottledSFXSound(alchemyData.explosionAudioBundle);    
            }
        }
        
        /// <summary>
        /// Creates a damage-free, multihit status-carrying entity sized by area of effect. Its
        /// pooled particle system is tracked in _alchemyPoisionCloudDatas, and Update later grows
        /// it, expires it and releases it.
        /// </summary>
        private void SpawnPoisionCloud(float3 position)
        {
            float3 forBulletOriginPos = position;
            Entity poisionCloudSpawnedEntity = entityManager.Instantiate(poisionCloudEntity);

            IWeaponStatProvider weaponStatProvider = rangedWeapon.WeaponStatProvider;
            InventoryWeaponData weaponData = rangedWeapon.WeaponData;
            InstancedItem instancedItem = rangedWeapon.InstancedItem;

            if (usePinYPoisionCloud)
            {
                position.y = pinYPoisionCloudEntity;
            }
            else
            {
                if (useOffsetYPoisionCloud)
                {
                    position.y += offsetYPoisionCloudEntity;
                }
            }

            entityManager.SetComponentData(poisionCloudSpawnedEntity, new Translation
            {
                Value = position
            });
            entityManager.SetComponentData(poisionCloudSpawnedEntity, new Rotation
            {
                Value = Quaternion.identity
            });

            // Zero damage with noDamageNoHit, useAtkShared and multihit over multiHitAtkDuration
            // means the cloud works only through the proc set by StatusEffectConfiguration.
            AttackComponent attackComponent = new AttackComponent
            {
                weapon = weaponData.ItemID,
                itemInstanceID = instancedItem.InstanceID,
                shakeType = poisionCloudShakeType,
                impactType = poisionCloudImpactType,
                damage = 0f,
                alwayPassthrough = true,
                passthroughCount = 0,
                manually = true,
                force = 0,
                forceOrigin = position.toPinnedY(),
                critChance = 0,
                critModifier = 0,
                multihit = true,
                hasProc = false,
                useAtkShared = true,
                duration = multiHitAtkDuration,
                noDamageNoHit = true
            };
            
            StatusEffectConfiguration(ref attackComponent);
                        
            PostprocessBehaviorAttackComponent(ref attackComponent);
            entityManager.SetComponentData(poisionCloudSpawnedEntity, attackComponent);

            float areaOfEffect = weaponStatProvider.GetWeaponAreaOfEffect(weaponData, instancedItem.Rarity, instancedItem);
            
            float scaleEntity = areaOfEffect * scaleEntityPoisionCloud;
            _colliderCachetor.UpdateCylinderCollider(entityManager, poisionCloudSpawnedEntity, scaleEntity);

            //FX
            position = forBulletOriginPos;
            // Same pin-then-offset rule as the entity height, and here the effect offset also
            // requires useOffsetYPoisionCloud.
            if (usePinYPoisionCloud)
            {
                position.y = pinYPoisionCloudFX;
            }
            else if (useOffsetYPoisionCloud)
            {
                position.y += offsetYPoisionCloudFX;
            }
            GameObject vfx = PoolManager.GetPool(alchemyData.posionCloudPrefabFX)
                .RetrieveObject(position, Quaternion.identity);
            // When animating, the cloud starts at zero scale and Update grows it toward
            // targetLocalScale. Otherwise it appears at full size at once.
            vfx.transform.localScale = animatePoistionCloud
                ? Vector3.zero
                : Vector3.one * (scaleFXPoisionCloud * scaleEntity);
                
            var particleSys = vfx.GetComponent<ParticleSystem>();
            // Cloud lifetime comes from the weapon's secondary Duration stat for this rarity. If
            // the stat is missing it is 0, and the cloud expires on the next Update.
            float duration = InventoryItemData.GetKeyedTieredValue(weaponData.secondaryStats,
                instancedItem.Rarity, ItemStatID.Duration, out float value) ? value : 0f;
            
            var key = new AlchemyPoisionCloudData
            {
                vfx = particleSys,
                entity = poisionCloudSpawnedEntity,
                lifetime = duration,
                totalLifetime = duration,
                triggerDelayedPoisionToPool = false,
                timeToPool = timePoisionToPool,
                enableAnimation = animatePoistionCloud,
                timerAnimation = 0f,
                targetLocalScale = scaleFXPoisionCloud * scaleEntity
            };
            // Restores the pooled particle system to its starting state before tracking begins,
            // since the object may have been stopped by an earlier cloud.
            key.ResetPoisionCloudFX(remapCurveSimulationSpeed.x, positionCloudClearParticle == PositionCloudClearParticle.Looping);
            _alchemyPoisionCloudDatas.Add(key);
        }
        
        /// <summary>
        /// Computes a lob velocity from the horizontal distance and creates the bullet and
        /// projectile pair. It also spawns the muzzle effect and registers the pair for cleanup.
        /// </summary>
        public override void SpawnProjectile(Vector3 sourcePosition, Vector3 targetPosition, bool spawnMuzzle, int projectileIdx)
        {
            Vector3 modifiedSourcePosition = sourcePosition;
            Vector3 modifiedTargetPosition  = targetPosition;
            // Only the Y used for aiming is replaced. The entities still spawn at the real
            // sourcePosition.
            modifiedSourcePosition.y = targetPosY;
            modifiedTargetPosition.y = targetPosY;
            float3 force = modifiedTargetPosition - modifiedSourcePosition;
            float distance = math.length(force);
            // Clamps the aim distance into [minRangeDistance, rangeMinMaxRemap.y]. For example,
            // with 2.5 and 10, a 1-unit throw counts as 2.5 and a 14-unit throw as 10.
            float xyzRange = math.clamp(distance, minRangeDistance, rangeMinMaxRemap.y);

            if (useMinRangeDistance)
            {
                // Guards against dividing by zero when the target is directly above or below the
                // source. In that case force stays zero and the shot goes straight up.
                if (distance > 0f)
                {
                    force *= xyzRange /distance;    
                }
            }
            
            // Normalises the clamped range to 0..1. For example, range 5 over (2.5, 10) gives (5 −
            // 2.5) / 7.5 ≈ 0.33, which both curves then evaluate.
            float unLerpXZRange = math.unlerp(rangeMinMaxRemap.x, rangeMinMaxRemap.y, xyzRange);
            
            float curveYVelocity = yVelocityCurve.Evaluate(unLerpXZRange);
            float remapYVelocity = math.remap(0f, 1f, yVelocityMinMaxRemap.x, yVelocityMinMaxRemap.y, curveYVelocity);
            float curveXZScaleVelocity = scaleXZVelocityCurve.Evaluate(unLerpXZRange);
            float remapXZScaleVelocity = math.remap(0f, 1f, xzVelocityMinMaxScaleRemap.x, xzVelocityMinMaxScaleRemap.y, curveXZScaleVelocity); 
            
            // The vertical lift is added first, and then only x and z are scaled. For example,
            // force (3,0,4), lift 6 and XZ scale 1.5 give (4.5, 6, 6).
            float3 calculatedVelocity =  (force + new float3(0f, remapYVelocity, 0f)) * new float3(remapXZScaleVelocity, 1f, remapXZScaleVelocity);
            
            
            Entity bulletSpawnedEntity = entityManager.Instantiate(bulletEntity);
            entityManager.SetComponentData(bulletSpawnedEntity, new Translation
            {
                Value = sourcePosition
            });
            
            // Aims along the launch velocity, then applies the controller's default bullet
            // rotation offset so the model faces the right way.
            Quaternion rotationBullet = quaternion.LookRotation(calculatedVelocity, math.up()) * Quaternion.Euler(_rangedWeaponController.DefaultOffetBulletRot);
            entityManager.SetComponentData(bulletSpawnedEntity, new Rotation
            {
                Value = rotationBullet
            });
            
            
            entityManager.SetComponentData(bulletSpawnedEntity, new PhysicsVelocity
            {
                Linear = calculatedVelocity,
                Angular = float3.zero
            });

            // The start damping and gravity are written directly, so the body starts with the same
            // values the modifier component interpolates from.
            entityManager.SetComponentData(bulletSpawnedEntity, new PhysicsDamping
            {
                Angular = dampingAngular,
                Linear = startLinearDamping
            });

            entityManager.SetComponentData(bulletSpawnedEntity, new PhysicsGravityFactor
            {
                Value = startGravityFactor
            });

            // Carries start and end values, eases and durations for gravity factor and linear
            // damping, with enableModify initially false. HandleBullet later sets
            // disableModifyRotation on landing.
            entityManager.SetComponentData(bulletSpawnedEntity, new GravityAndDampingModifierComponent
            {
                enableModify = false,
                disableModifyRotation = false,
                previousPos = sourcePosition,
                yPosStartModifyPhysics = startYPosModifyPhysics,

                timerGravityModify = 0f,
                durationGravityModify = durationGravityModify,
                gravityFactorStart = startGravityFactor,
                gravityFactorEnd = endGravityFactor,
                gravityEase = gravityEase,

                timerDampingLinearModify = 0f,
                durationDampingLinearModify = durationDamping,
                dampingLinearStart = startLinearDamping,
                dampingLinearEnd = endLinearDamping,
                dampingLinearEase = linearDampingEase
            });
            
            // The projectile entity follows the bullet through FollowerComponent. It is the entity
            // that ground-hit events and the blink and detonation callbacks work with.
            Entity projectileSpawnedEntity = entityManager.Instantiate(projectileEntity);
            entityManager.SetComponentData(projectileSpawnedEntity, new Translation
            {
                Value = sourcePosition
            });
            entityManager.SetComponentData(projectileSpawnedEntity, new Rotation
            {
                Value = rotationBullet
            });
            entityManager.SetComponentData(projectileSpawnedEntity, new FollowerComponent
            {
                entity = bulletSpawnedEntity
            });
            // destroyManual is set because this behavior destroys the pair itself in the clear
            // callback or in Shutdown.
            entityManager.SetComponentData(projectileSpawnedEntity, new ProjectileComponent
            {
                projectileOrbitType = ProjectileOrbitType.Arc,
                changeCleanDistance = true,
                destroyManual = true,
                lockMovement = false,
                lockAtGroundLevel = false,
                maxDistance = 0f,
                bouncing = false,
                homing = false,
                p2 = new float3(1f, 0f, 0f)
            });
            // The projectile carries only the item instance ID and passthrough and discard flags,
            // without damage. Damage comes from the explosion and cloud entities.
            entityManager.SetComponentData(projectileSpawnedEntity, new AttackComponent
            {
                itemInstanceID = rangedWeapon.InstancedItem.InstanceID,
                discard = true,
                discardBreakable = true,
                manually = true,
                alwayPassthrough = true
            });
            // Blinking starts disabled. The first delayed callback in HandleBullet flips enable
            // once delayBeforeBlinkEmission has passed.
            entityManager.SetComponentData(projectileSpawnedEntity, new EmissionBlinkComponent
            {
                enable = false,
                blinkCount = blinkCount,
                blinkEase = blinkEase,
                duration = durationBlinkEmission,
                startEmissionValue = startEmissionValue,
                endEmissionValue = endEmissionValue,
                count = 0,
                timer = 0f
            });
            
            entityManager.SetComponentData(bulletSpawnedEntity, new FollowableComponent
            {
                position = sourcePosition,
                rotation = rotationBullet
            });

            // Links the bullet back to its projectile, so the relation exists in both directions.
            entityManager.SetComponentData(bulletSpawnedEntity, new AttackDynamicComponent
            {
                projectileEntity = projectileSpawnedEntity
            });

            //VFX Muzzle
            if (rangedWeapon && rangedWeapon.ImpactSpawner != null && _rangedWeaponController && _rangedWeaponController.OriginMuzzleTrans != null)
            {
                // Only the first projectile of a volley spawns a muzzle effect, placed
                // distanceMuzzle units ahead of the muzzle along its forward axis.
                if (spawnMuzzle && projectileIdx == 0 && muzzleID != MuzzleID.none)
                {
                    Vector3 forwardMuzzle = _rangedWeaponController.OriginMuzzleTrans.rotation * Vector3.forward;
                    rangedWeapon.ImpactSpawner.SpawnMuzzle(muzzleID, 
                        _rangedWeaponController.OriginMuzzleTrans.position +
                        forwardMuzzle * distanceMuzzle,
                        _rangedWeaponController.OriginMuzzleTrans.rotation);
                }
            }

            // Indexer assignment, so a repeated key overwrites instead of throwing.
            _hashMapAlchemies[projectileSpawnedEntity] = bulletSpawnedEntity;
        }

        /// <summary>
        /// Leaves the attack untouched unless status procs are enabled. Preset values take priority
        /// when any exist; otherwise the weapon's secondary stats are used if allowed.
        /// </summary>
        private void StatusEffectConfiguration(ref AttackComponent attackComponent)
        {
            if (_procConfiguration.useStatusEffectProc)
            {
                if (_procConfiguration.usePresetProcValues && _procConfiguration.procValues.Count > 0)
                {
                    // Only the first preset entry is used. Any later entries are ignored.
                    ProcValue procValue = _procConfiguration.procValues[0];
                    attackComponent.hasProc = true;
                    attackComponent.procData = new ProcData
                    {
                        statusEffectID = _procConfiguration.statusEffectID,
                        chance = procValue.chance,
                        duration = procValue.duration,
                        value = procValue.value
                    };
                }
                else
                {
                    if (_procConfiguration.useWeaponSecondaryStats)
                    {
                        attackComponent.hasProc = true;
                        // The chance and duration come from the out values for this rarity. The
                        // proc value comes from the weapon's secondary damage.
                        InventoryItemData.GetKeyedTieredValue(rangedWeapon.WeaponData.secondaryStats,
                            rangedWeapon.InstancedItem.Rarity, ItemStatID.StatusEffectChance, out float procChance);
                        
                        InventoryItemData.GetKeyedTieredValue(rangedWeapon.WeaponData.secondaryStats,
                            rangedWeapon.InstancedItem.Rarity, ItemStatID.StatusEffectDuration, out float procDuration);
                        
                        float procValue = rangedWeapon.WeaponStatProvider.GetWeaponSecondDamage(rangedWeapon.WeaponData, rangedWeapon.InstancedItem.Rarity, rangedWeapon.InstancedItem);
                        
                        attackComponent.procData = new ProcData
                        {
                            statusEffectID = _procConfiguration.statusEffectID,
                            chance = procChance,
                            duration = procDuration,
                            value = procValue
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Reports the weapon's minimum range, or 0 when the limit is turned off.
        /// </summary>
        public override float CustomMinRangeWeapon()
        {
            if (!useMinRangeWeapon)
            {
                return 0f;
            }
            return minRangeWeapon;
        }

        /// <summary>
        /// Passes the appear tween sequence to the alchemy controller when one was found in Setup.
        /// </summary>
        public override void CustomWeaponAppear(Sequence sequence, float weaponAppearDuration)
        {
            if (_rangedWeaponController)
            { 
                _rangedWeaponController.CustomWeaponAppear(sequence, weaponAppearDuration);    
            }
        }

        /// <summary>
        /// Unsubscribes first so no new landings are queued. It then tears down pending timers,
        /// unlanded pairs and live clouds.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();
            var projectileSystem = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<ProjectileSystem>();
            if (projectileSystem != null)
            {
                projectileSystem.OnHitGroundPhysicsEvent -= HandleBulletHitGround;
            }
            // Only the clear callbacks run, so pending flasks are destroyed without exploding.
            foreach (var delayActionMedusaShield in _spawnExplosionActions)
            {
                delayActionMedusaShield.clearEntities?.Invoke();
            }
            _spawnExplosionActions.Clear();
            // Destroys every pair still registered, including flasks still in flight. The map is
            // cleared inside the same callback.
            _taskMasterSystem.AddUpdateCallback(() =>
            {
                foreach (KeyValuePair<Entity, Entity> keyValue in _hashMapAlchemies)
                {
                    (Entity, Entity) item = (keyValue.Key, keyValue.Value);
                    if (entityManager.Exists(item.Item1))
                    {
                        entityManager.DestroyEntity(item.Item1);
                    }

                    if (entityManager.Exists(item.Item2))
                    {
                        entityManager.DestroyEntity(item.Item2);
                    }
                }
                _hashMapAlchemies.Clear();
            });
            
            // Cloud effects are released to the pool immediately. Their entities are destroyed
            // through the task master system like the other entity work.
            foreach (AlchemyPoisionCloudData cloudData in _alchemyPoisionCloudDatas)
            {
                PoolManager.Release(cloudData.vfx.gameObject);
                _taskMasterSystem.AddUpdateCallback(() =>
                {
                    if (entityManager.Exists(cloudData.entity))
                    {
                        entityManager.DestroyEntity(cloudData.entity);
                    }
                });
            }
            _alchemyPoisionCloudDatas.Clear();
        }
        
        /// <summary>
        /// Ticks the landing timers and the poison clouds, in that order. It also offers a
        /// shift-click test shot when debug is on.
        /// </summary>
        private void Update()
        {
            float deltaTime = Time.deltaTime;
            for (int i = 0; i < _spawnExplosionActions.Count; i++)
            {
                DelayActionAlchemyLauncher medusaShieldRetreatTimer = _spawnExplosionActions[i];
                // The detonation countdown. When it runs out, the explosion and cloud are spawned
                // before the pair is destroyed, and the entry is removed in place; i-- keeps the
                // next entry from being skipped.
                medusaShieldRetreatTimer.delayBeforeClear -= deltaTime;
                if (medusaShieldRetreatTimer.delayBeforeClear <= 0f)
                {
                    medusaShieldRetreatTimer.spawnExplosion?.Invoke();
                    medusaShieldRetreatTimer.clearEntities?.Invoke();
                    _spawnExplosionActions.RemoveAt(i);
                    i--;
                }
                medusaShieldRetreatTimer.delayBeforeBlink -= deltaTime;
                if (medusaShieldRetreatTimer.delayBeforeBlink <= 0f)
                {
                    medusaShieldRetreatTimer.startBlink?.Invoke();
                    // Setting the timer to infinity makes the blink callback fire only once per
                    // entry.
                    medusaShieldRetreatTimer.delayBeforeBlink = Mathf.Infinity;
                }
            }
            
            for (int i = 0; i < _alchemyPoisionCloudDatas.Count; i++)
            {
                AlchemyPoisionCloudData cloudData = _alchemyPoisionCloudDatas[i];
                // Active phase: grow animation and lifetime countdown. Once expired, the entry
                // switches to the release countdown below.
                if (!cloudData.triggerDelayedPoisionToPool)
                {
                    if (cloudData.enableAnimation)
                    {
                        cloudData.timerAnimation += deltaTime;
                        // Normalised animation time, clamped so the curves are held at their end
                        // values after durationAnimation.
                        float timerNormalized = math.clamp(cloudData.timerAnimation / durationAnimation, 0f, 1f);
                        
                        float scaleCurveEval = scaleCurve.Evaluate(timerNormalized);
                        // Maps the curve's 0..1 output onto 0..targetLocalScale. For example, a
                        // target of 6 at a curve value of 0.5 gives scale 3.
                        float modifiedScaleCurveEval = math.remap(0f, 1f, 0f, cloudData.targetLocalScale, scaleCurveEval);
                        cloudData.vfx.transform.localScale = Vector3.one * modifiedScaleCurveEval;
                        
                        var main = cloudData.vfx.main;
                        float simulationSpeedCurveEval = simulationSpeedCuver.Evaluate(timerNormalized);
                        float modifiedSimulationSpeedEval = math.remap(0f, 1f, remapCurveSimulationSpeed.x, remapCurveSimulationSpeed.y, simulationSpeedCurveEval);
                        main.simulationSpeed = modifiedSimulationSpeedEval;
                    }
                    
                    cloudData.lifetime -= Time.deltaTime;
                    if (cloudData.lifetime <= 0f)
                    {
                        // Stops the particles in the selected mode and destroys the damaging
                        // entity. The particle object stays visible for timeToPool seconds before
                        // release.
                        cloudData.CleanPoisionCloudFX(poolPoistionCloudSimulationSpeed, positionCloudClearParticle == PositionCloudClearParticle.Looping);
                        cloudData.triggerDelayedPoisionToPool = true;
                        _taskMasterSystem.AddUpdateCallback(() =>
                        {
                            if (entityManager.Exists(cloudData.entity))
                            {
                                entityManager.DestroyEntity(cloudData.entity);
                            }
                        });
                    }
                }
                else
                {
                    cloudData.timeToPool -= Time.deltaTime;
                    if (cloudData.timeToPool <= 0f)
                    {
                        // Removes the entry in place, and i-- keeps the following cloud from being
                        // skipped.
                        PoolManager.Release(cloudData.vfx.gameObject);
                        _alchemyPoisionCloudDatas.RemoveAt(i);
                        i--;
                    }
                }
            }
            
            // Debug only: holding left Shift while left-clicking fires a test flask at the clicked
            // point.
            if (debug && Input.GetMouseButtonDown(0) && Input.GetKey(KeyCode.LeftShift))
            {
                Camera mainCamera = Camera.main;
                if (!mainCamera)
                {
                    return;
                }
                UnityEngine.Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
                // Casts against the horizontal plane at height 0 to turn the mouse position into a
                // target point.
                UnityEngine.Plane plane = new UnityEngine.Plane(Vector3.up, Vector3.zero);
                if (plane.Raycast(ray, out float enter))
                {
                    var click = ray.GetPoint(enter);
                    IHeroPositionProvider heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
                    Vector3 heroPos = heroPositionProvider.GetTargetPosition();
                    
                    
                    // Fires from 1.5 units above the hero's target position. spawnMuzzle is false,
                    // so no muzzle effect appears.
                    SpawnProjectile(heroPos + new Vector3(0,1.5f,0), click, false, 0);
                }
            }
        }
    }
}
