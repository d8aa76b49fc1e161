/*
 * Drives a flame-thrower ranged weapon. Each SpawnProjectile call emits flame particles from one
 * pooled particle system and instantiates an ECS entity from a converted casting prefab, which
 * carries movement and attack data, while Update steers the weapon transform. Aiming runs in two
 * timed phases: first the weapon slerps toward the new target over lerpToNewtargetTime, then it
 * sweeps across ±angle around that target for lockDirectionTime, after which live aiming resumes
 * through UpdateLiveAimTarget. Setup must run first, since it fetches the pooled instance, the
 * entity manager and the curve bounds; Shutdown releases them and stops the looping flame sound.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Collections;
using Random = UnityEngine.Random;
using Unity.Transforms;
using Unity.Mathematics;
using VContainer;

namespace NORDEVEX{
    public class FlameBehavior : RangedWeaponBehavior
    {
        [SerializeField] private GameObject flamePrefab;
        [SerializeField] private GameObject castingPrefab;
        /// <summary>
        /// Seconds a flame particle takes to cover the weapon range, because particle speed is
        /// range divided by this value.
        /// </summary>
        [SerializeField] private float vfxMoveTime = 0.75f;
        /// <summary>
        /// The casting entity's speed is range / castingmoveTime, so 6 / 0.75 gives 8.
        /// </summary>
        [SerializeField] private float castingmoveTime = 0.75f;
        /// <summary>
        /// Replaced on every SpawnProjectile call by range / castingmoveTime.
        /// </summary>
        [SerializeField] private float proSpeed;
        [SerializeField] private float emitSpeed;
        [SerializeField] private ImpactType projectileImpactType = ImpactType.Type1;
        
        [SerializeField] private float vfxRange;
        /// <summary>
        /// Range the prefab's particle settings are authored for; ConfigVFX multiplies every speed
        /// and most sizes by range / 10.
        /// </summary>
        private float vfxDefaultRange = 10f;

        /// <summary>
        /// Range that matches the casting prefab at unit scale; Setup scales the prefab by vfxRange
        /// / 4.
        /// </summary>
        private float defaultCastingRange = 4f;
        [SerializeField] private int jitterProjectileDirection;
        
        [Header("Config VFX")]
        [SerializeField] private VFXFlameWandOrigiParameters originVfxParameters;
        [SerializeField] private float vfxCooldownCompareWeaponCooldown;
        [SerializeField] private float emitParams;
        [SerializeField] private Quaternion projectileOffsetRotate = Quaternion.identity;

        [SerializeField] private Quaternion weaponOffsetRotate = Quaternion.identity;
        [SerializeField] private ProcConfiguration procConfiguration;
        
        private bool activeBehavior = false;
        private float vfxCoolDown;
        private float _coolDown;
        /// <summary>
        /// Horizontal unit direction shared by particle velocity and entity rotation and movement.
        /// SpawnProjectile, LerpDirection and the aim phase of Update all write it.
        /// </summary>
        private Vector3 vfxDirextion;
        private float _rangeAttack;
        private Entity castingEntity;
        private EntityManager em;
        private StandardRangedWeapon _rangedWeapon;
        private ParticleSystem particleSystem;
        private GameObject flameInstance;
        /// <summary>
        /// Refilled by each proximity query; only its Length is read.
        /// </summary>
        private NativeList<Target> targets;

        #region inject
        [Inject] private IEntityPropProvider _entityPropProvider;
        [Inject] private IImpactSpawner _impactSpawner;
        [Inject] private IHeroMovementProvider _heroMovementProvider;
        [Inject] protected ISoundPlayer _soundPlayer;
        [Inject] protected IProximityProvider _proximityProvider;
        [Inject] protected IHeroPositionProvider _heroPositionProvider;
        [Inject] protected IWeaponStatProvider _statProvider;
        [Inject] protected IPauseGame _iPauseGame;

        #endregion


        #region RotateMidAction
        [SerializeField] private float lockDirectionTime;
        [SerializeField] private float angle;
        [SerializeField] private float lerpToNewtargetTime;
        [SerializeField] protected MuzzleID projectileMuzzleID;
        [SerializeField] private AnimationCurve speedSimulationCurve;
        /// <summary>
        /// Smallest and largest key values of speedSimulationCurve, found in Setup; UnlerpCustom
        /// uses them to map curve output onto 0..1.
        /// </summary>
        private float minSpeedCurve, maxSpeedCurve;
        /// <summary>
        /// True during the sweep phase; while it is true, UpdateLiveAimTarget returns false.
        /// </summary>
        private bool lockDirection;
        private Vector3 targetPos;
        /// <summary>
        /// Sweep countdown, running from lockDirectionTime down to 0.
        /// </summary>
        private float _lockDirectionTime;
        /// <summary>
        /// Aim countdown, running from lerpToNewtargetTime down to 0.
        /// </summary>
        private float _lerpToNewTargetTime;
        /// <summary>
        /// Flips on each newly accepted target, so successive sweeps alternate direction.
        /// </summary>
        private bool loopDirection;
        private Vector3 spawnPosition;
        /// <summary>
        /// True during the aim phase; Update returns right after it, so aim and sweep never run in
        /// the same frame.
        /// </summary>
        private bool foundTarget;
        private Vector3 targetFound;
        /// <summary>
        /// True once the looping flame sound has started for a nearby target, so SpawnProjectile
        /// doesn't start a second loop.
        /// </summary>
        private bool isThrowingFlameVfx;
        private bool notRotateOnEndAction;

        #region CustomRotation

        /// <summary>
        /// Set through CustomRotation and null until then; every rotation write checks it first.
        /// </summary>
        private Transform weaponTrans;

        #endregion

        #endregion

        /// <summary>
        /// Id of the looping flame sound, or -1 when none is playing.
        /// </summary>
        private int flameThrowSFXId = -1;
        private float attackRange;
        #region Unity 
        public override void Setup(StandardRangedWeapon rangedWeapon)
        {
            base.Setup(rangedWeapon);
            _rangedWeapon = rangedWeapon;
            // Range from the weapon's own stat provider; it sets particle and entity speeds.
            var rangeAttak =
                _rangedWeapon.WeaponStatProvider.GetWeaponRange(_rangedWeapon.WeaponData,
                    _rangedWeapon.InstancedItem.Rarity, this.rangedWeapon.InstancedItem);
            _rangeAttack = rangeAttak;
            flameThrowSFXId = -1;
            ConfigVFX(vfxRange);
            // For example, vfxRange 8 gives scale 8 / 4 = 2. The scale is written to the prefab
            // before conversion, so the converted entity carries it.
            var scale = vfxRange / defaultCastingRange;
            castingPrefab.transform.localScale = Vector3.one * scale;
            // Converted once here; each shot instantiates a copy of this entity.
            castingEntity = _entityPropProvider.ConvertEntity(castingPrefab);
            activeBehavior = false;
            em = World.DefaultGameObjectInjectionWorld.EntityManager;
            // One pooled instance is held for the behavior's lifetime, and particles are emitted
            // into it rather than spawned as objects.
            flameInstance = PoolManager.GetPool(flamePrefab).RetrieveObject();
            
            particleSystem = flameInstance.GetComponent<ParticleSystem>();
            //rotate mid action
            var keys = speedSimulationCurve.keys;
            // Starting at opposite extremes lets the first key set both bounds; keys 0.2, 1 and
            // 0.5 give a min of 0.2 and a max of 1.
            minSpeedCurve = float.MaxValue;
            maxSpeedCurve = float.MinValue;
            foreach (var key in keys)
            {
                if (key.value > maxSpeedCurve)
                {
                    maxSpeedCurve = key.value;
                }

                if (key.value < minSpeedCurve)
                {
                    minSpeedCurve = key.value;
                }
            }

            // Range from the injected stat provider; it is the radius of the proximity queries.
            attackRange =
                _statProvider.GetWeaponRange(_rangedWeapon.WeaponData, _rangedWeapon.InstancedItem.Rarity, this.rangedWeapon.InstancedItem);
            // Removing the handlers before adding them keeps a single subscription if Setup runs
            // more than once.
            _iPauseGame.OnPauseGame -= PauseGameHandle;
            _iPauseGame.OnUnpauseGame -= UnPauseGameHandle;
            _iPauseGame.OnPauseGame += PauseGameHandle;
            _iPauseGame.OnUnpauseGame += UnPauseGameHandle;
        }

        private void UnPauseGameHandle()
        {
            _soundPlayer.PauseSound(flameThrowSFXId, true);
        }

        private void PauseGameHandle()
        {
            _soundPlayer.PauseSound(flameThrowSFXId, false);
        }

        public override void Shutdown()
        {
            base.Shutdown();
            // Cancels the pending delayed emit from SpawnProjectile. Nulling particleSystem below
            // also makes any emit that still runs return early.
            CancelInvoke($"SpawnFlameVfx");
            activeBehavior = false;
            PoolManager.Release(flameInstance);
            if (flameThrowSFXId != -1)
            {
                _soundPlayer.StopSound(flameThrowSFXId);
                flameThrowSFXId = -1;
            }
            particleSystem = null;
            flameInstance = null;
            _iPauseGame.OnPauseGame -= PauseGameHandle;
            _iPauseGame.OnUnpauseGame -= UnPauseGameHandle;
        }

        /// <summary>
        /// Does nothing until the first shot sets activeBehavior, or while the hero is dead.
        /// Otherwise it stops the flame sound when no target is in range, then advances either the
        /// aim phase or the sweep phase.
        /// </summary>
        private void Update()
        {
            if (!activeBehavior)
            {
                return;
            }
            
            if (_heroMovementProvider.IsHeroDead)
            {
                return;
            }

            // Re-queried every frame, so the sound stops as soon as no target is within
            // attackRange; only SpawnProjectile restarts it.
            targets = ProximitySystem.GetRandomTargets(1, _heroPositionProvider.GetTargetPosition(), 0, attackRange, 1);
            
            if (targets.Length == 0 && isThrowingFlameVfx)
            {
                if (flameThrowSFXId != -1)
                {
                    _soundPlayer.StopSound(flameThrowSFXId);
                    flameThrowSFXId = -1;
                }
                isThrowingFlameVfx = false;
            }
            if (foundTarget)
            {
                // The aim t is remaining / total, which runs from 1 down to 0, so each frame's
                // slerp moves further from the current rotation toward the target. For example,
                // 0.05 s left of 0.2 gives t = 0.25.
                if (_lerpToNewTargetTime > 0f)
                {
                    _lerpToNewTargetTime -= Time.deltaTime;
                    lockDirection = false;
                    if (-lerpToNewtargetTime<lerpToNewtargetTime - 0.25f)
                    {
                        notRotateOnEndAction = false;
                    }
                    AimAtNew(_lerpToNewTargetTime / lerpToNewtargetTime );
                    if (weaponTrans!=null)
                    {
                        // During the aim phase, particles follow the weapon's actual facing with
                        // the offset applied.
                        vfxDirextion = weaponTrans.rotation * weaponOffsetRotate * Vector3.forward;
                    }
                }
                else
                {
                    // When the aim countdown ends, control moves to the sweep phase and the aim
                    // countdown is refilled for the next target.
                    foundTarget = false;
                    lockDirection = true;
                    notRotateOnEndAction = true;
                    _lerpToNewTargetTime = lerpToNewtargetTime;
                }
            }
            // Returning here makes the sweep start on the next frame.
            if (foundTarget)
            {
                return;
            }
            if (!lockDirection)
            {
                return;
            }
            
            // When the sweep countdown reaches 0, lockDirection clears and live aiming resumes
            // until SpawnProjectile accepts a new target.
            if (_lockDirectionTime > 0f)
            {
                _lockDirectionTime -= Time.deltaTime;
                LerpDirection();
            }
            else
            {
                lockDirection = false;
            }
        }

        /// <summary>
        /// Faces targetFound on the horizontal plane, applies weaponOffsetRotate after the look
        /// rotation, and blends from there toward the current rotation by t. A t of 1 keeps the
        /// current rotation; a t of 0 fully faces the target.
        /// </summary>
        private void AimAtNew(float t)
        {
            if (weaponTrans!=null)
            {
                var vector3 = Vector3.Normalize(VectorExtensions.ToPinnedY((targetFound - weaponTrans.position)));
                var newDirection = Quaternion.LookRotation(vector3,Vector3.up)*weaponOffsetRotate;
                weaponTrans.rotation = Quaternion.Slerp(newDirection, weaponTrans.rotation, t);
            }
        }

        #endregion

        #region OverrideBehavior

        /// <summary>
        /// Returning false keeps the base aiming from overriding the rotations set here.
        /// </summary>
        public override bool UseDefaultAimAt(Vector3 position)
        {
            return false;
        }
        
        public override bool FreeUpdateAnchorOnAction()
        {
            return notRotateOnEndAction;
        }

        /// <summary>
        /// Live target updates are allowed only outside the sweep phase.
        /// </summary>
        public override bool UpdateLiveAimTarget()
        {
            return !lockDirection;
        }
        
        /// <summary>
        /// Clamps the distance to [minDistanceAnchor, maxDistanceAnchor] and maps it to 0..1. It
        /// then evaluates the curve, normalizes that value by the key bounds, and lerps between
        /// customMinSpeedSimulationPercent × default and default. With bounds 2 and 4.5, a distance
        /// of 3.25 maps to 0.5; a normalized curve value of 0.5 with default 12 gives lerp(1, 12,
        /// 0.5) = 6.5.
        /// </summary>
        public override float CustomAnchoringSpeedSimulation(float magnitudeToAnchor)
        {
            //custom anchor speed when hero turn
            var defaultSpeed = rangedWeapon.AnchorProvider.GetSimulationSpeed();
            var clampMagnitudeToAnchor = math.clamp(magnitudeToAnchor,minDistanceAnchor,maxDistanceAnchor);
            var unlerpMagnitude = math.unlerp(minDistanceAnchor, maxDistanceAnchor, clampMagnitudeToAnchor);
            var customSpeaRate = speedSimulationCurve.Evaluate(unlerpMagnitude);
            var resultSpeed = math.lerp(customMinSpeedSimulationPercent * defaultSpeed, defaultSpeed,
                UnlerpCustom(customSpeaRate, minSpeedCurve, maxSpeedCurve));
            return resultSpeed;
        }

        /// <summary>
        /// When the bounds are within 0.001 (a flat curve) this returns 0, giving the minimum speed
        /// instead of dividing by near zero. If the curve overshoots its keys, x can fall outside
        /// [a, b] and the result leaves 0..1.
        /// </summary>
        private float UnlerpCustom(float x, float a, float b)
        {
            if (math.abs(b - a) < 0.001f)
            {
                return 0;
            }
            else
            {
                return (x - a) / (b - a);
            }
        }
        /// <summary>
        /// Only stores the transform and ignores rot; Update applies the rotation later.
        /// </summary>
        public override void CustomRotation(Transform weaponTransform, Quaternion rot)
        {
            weaponTrans = weaponTransform;
        }
        /// <summary>
        /// Takes the horizontal direction from spawnPosition to targetPos and turns it by +angle
        /// and -angle about Y. With t = remaining / total falling from 1 to 0, loopDirection true
        /// sweeps from the -angle side to the +angle side, and false sweeps the reverse. An angle
        /// of 20 covers 40 degrees.
        /// </summary>
        private void LerpDirection()
        {
            Vector3 mainDirecion = Vector3.Normalize(VectorExtensions.ToPinnedY(targetPos)
                                                     - VectorExtensions.ToPinnedY(spawnPosition));
            Vector3 leftdDirection = Quaternion.Euler(0,angle,0) * mainDirecion;
            Vector3 rightDireciotn = Quaternion.Euler(0,-angle,0) * mainDirecion;
            Vector3 finalDirection = loopDirection
                ? Vector3.Slerp(leftdDirection, rightDireciotn, _lockDirectionTime / lockDirectionTime)
                : Vector3.Slerp(rightDireciotn, leftdDirection, _lockDirectionTime / lockDirectionTime);
            vfxDirextion = finalDirection ;
            if (weaponTrans!=null)
            {
                // The weapon rotation is slerped with the same t, so the weapon and the particle
                // direction stay matched.
                var leftQuaternion = Quaternion.LookRotation(leftdDirection) *weaponOffsetRotate;
                var rightQuaternion = Quaternion.LookRotation(rightDireciotn) * weaponOffsetRotate;
                var finalRotation = loopDirection
                    ? Quaternion.Slerp(leftQuaternion, rightQuaternion, _lockDirectionTime / lockDirectionTime)
                    : Quaternion.Slerp(rightQuaternion, leftQuaternion, _lockDirectionTime / lockDirectionTime);
                weaponTrans.rotation =   finalRotation;
            }
        }

        #endregion

        #region Spawn Projectile
        /// <summary>
        /// The first call activates the behavior and starts an aim phase. Later calls accept a new
        /// target only when neither phase is running. Every call emits flame particles, may start
        /// the sound, and creates one attack entity.
        /// </summary>
        public override void SpawnProjectile(Vector3 sourcePosition, Vector3 targetPosition, bool spawnMuzzle,
            int projectileIdx)
        {
            //projectile
            IWeaponStatProvider statProvider = _rangedWeapon.WeaponStatProvider;
            InventoryWeaponData weaponData = _rangedWeapon.InstancedItem.ItemData as InventoryWeaponData;
            InstancedItem instancedItem = _rangedWeapon.InstancedItem;
            Vector3 spawnPosition = _rangedWeapon.GetSpawnPosition();
            Vector3 direction = Vector3.Normalize(VectorExtensions.ToPinnedY(targetPosition)
                                                  - VectorExtensions.ToPinnedY(spawnPosition));
            // On the first shot both countdowns start full, and the aim phase begins at once.
            if (!activeBehavior)
            {
                activeBehavior = true;
                vfxDirextion = direction;
                targetPos = targetPosition;
                _lockDirectionTime = lockDirectionTime;
                this.spawnPosition = spawnPosition;
                foundTarget = true;
                _lerpToNewTargetTime = lerpToNewtargetTime;
            } else if (!lockDirection && !foundTarget)
            {
                // Only reached when idle, which is after the previous sweep has ended. It flips
                // the sweep direction and refills the sweep countdown; the aim countdown was
                // already refilled when the last aim phase ended.
                loopDirection = !loopDirection;
                targetPos = targetPosition;
                vfxDirextion = direction;
                this.spawnPosition = spawnPosition;
                foundTarget = true;
                notRotateOnEndAction = true;
                _lockDirectionTime = lockDirectionTime;
            }
            //vfxSpawn
            Vector3 vfxSpawnPos = spawnPosition;
            // The entity's rotation comes from the current flame direction, with
            // projectileOffsetRotate applied after it.
            Quaternion spawnquat = Quaternion.LookRotation(vfxDirextion) * projectileOffsetRotate;
            
            proSpeed = _rangeAttack / castingmoveTime ;
            var projectileComponent = new ProjectileComponent
            {
                speed = proSpeed,
                direction = vfxDirextion,
                targetPosition = targetPosition
            };
            
            // Emits now and once more after flameVfxDelay. Cancelling before Invoke keeps at most
            // one delayed emit pending, so rapid shots push it back.
            SpawnFlameVfx();
            CancelInvoke($"SpawnFlameVfx");
            Invoke($"SpawnFlameVfx", flameVfxDelay);
            
            // The looping sound starts only when a target is in range and no loop is already
            // playing.
            targets = ProximitySystem.GetRandomTargets(1, _heroPositionProvider.GetTargetPosition(), 0, attackRange, 1);
            if (targets.Length!=0 && !isThrowingFlameVfx)
            {
                flameThrowSFXId = _soundPlayer.PlayControllableSFXSound(GameSoundID.RangedWeaponFlameThrow, true, 0f, 0f);
                isThrowingFlameVfx = true;
            }
            //create entity
            var aoe =
                em.Instantiate(castingEntity);
            // The new entity gets its spawn position, rotation and movement data here, and its
            // attack data below.
            em.SetComponentData(aoe,
                new Translation()
                    { Value = vfxSpawnPos });
            em.SetComponentData(aoe,
                new Rotation()
                    { Value = spawnquat });
            em.SetComponentData(aoe, projectileComponent);
            //attack
            var attackComp = new AttackComponent()
            {
                weapon = weaponData.ItemID,
                itemInstanceID = _rangedWeapon.InstancedItem.InstanceID,
                damage = statProvider.GetWeaponDamage(weaponData, instancedItem.Rarity, instancedItem),
                force = statProvider.GetWeaponKnockback(weaponData, instancedItem.Rarity),
                forceOrigin = _rangedWeapon.Origin,
                impactType = projectileImpactType,
                shakeType = ShakeType.Generic,
                alwayPassthrough = true,
                passthroughCount = 1,
                critChance = statProvider.GetWeaponCritChance(weaponData, instancedItem.Rarity, instancedItem),
                critModifier = statProvider.GetWeaponCritModifier(weaponData, instancedItem.Rarity, instancedItem),
                lifesteal = statProvider.GetWeaponLifeStealChance(weaponData, instancedItem.Rarity, instancedItem),
                multihit =  false,
                isHit = false,
                manually = false
            };
            PostprocessBehaviorAttackComponent(ref attackComp);
            ConfigureProcData(ref attackComp);
            PostprocessBehaviorAttackComponent(ref attackComp);
            em.SetComponentData(aoe,
                attackComp);
        }
        
        private void SpawnMuzzle(float3 spawnPosition)
        {
            // Muzzle effects are skipped when the ID is Invalid.
            if (projectileMuzzleID != MuzzleID.Invalid)
            {
                _impactSpawner.SpawnMuzzle(projectileMuzzleID, spawnPosition, Quaternion.identity);
            }
        }
        /// <summary>
        /// The preset branch uses only the first entry of procValues. The secondary-stats branch
        /// defaults chance to 1 and duration to 0 when those stats are absent, and uses secondary
        /// damage as the value. With presets enabled but an empty list, control falls through to
        /// the secondary-stats branch; if neither branch applies, no proc is set.
        /// </summary>
        private void ConfigureProcData(ref AttackComponent attackComp)
        {
            var weaponData = _rangedWeapon.InstancedItem.ItemData as InventoryWeaponData;
            var instancedItem = _rangedWeapon.InstancedItem;

            if (procConfiguration.useStatusEffectProc)
            {
                if (procConfiguration.usePresetProcValues && procConfiguration.procValues.Count > 0)
                {
                    attackComp.hasProc = true;
                    attackComp.procData = new ProcData()
                    {
                        statusEffectID = procConfiguration.statusEffectID,
                        chance = procConfiguration.procValues[0].chance,
                        duration = procConfiguration.procValues[0].duration,
                        value = procConfiguration.procValues[0].value
                    };
                }
                else if (procConfiguration.useWeaponSecondaryStats)
                {
                    attackComp.hasProc = true;
                    bool hasChance = InventoryItemData.GetKeyedTieredValue(weaponData.secondaryStats, instancedItem.Rarity, ItemStatID.Chance, out float chance);
                    bool hasDuration = InventoryItemData.GetKeyedTieredValue(weaponData.secondaryStats, instancedItem.Rarity, ItemStatID.Duration, out float duration);

                    attackComp.procData = new ProcData()
                    {
                        statusEffectID = procConfiguration.statusEffectID,
                        chance = hasChance ? chance : 1,
                        duration = hasDuration ? duration : 0,
                        value = _rangedWeapon.WeaponStatProvider.GetWeaponSecondDamage(weaponData, instancedItem.Rarity, instancedItem)
                    };
                }
            }
        }
        private void SpawnFlameVfx()
        {
            // Returns early once Shutdown has nulled these, so a delayed Invoke does nothing.
            if (particleSystem == null || flameInstance == null)
            {
                return;
            }
            Vector3 spawnPosition = _rangedWeapon.GetSpawnPosition();
            // Despite its name this is a speed: a range of 6 with vfxMoveTime 0.75 gives 8
            // units/s. Because vfxDirextion is unit length, the particle covers the range in
            // vfxMoveTime.
            float time = (_rangeAttack / vfxMoveTime);
            
            var emitParams = new ParticleSystem.EmitParams
            {
                position = spawnPosition,
                velocity = vfxDirextion * time
            };
            
            particleSystem.Emit(emitParams, 1);
            SpawnMuzzle(spawnPosition);
        }

        #endregion

        #region Config Range
        /// <summary>
        /// Edits the first five child particle systems of flamePrefab itself, by child index: 0
        /// fire seed, 1 fire, 2 smoke, 3 dots, 4 distortion. It scales them by range / 10, so a
        /// fireSpeed of 5 at range 8 becomes 4. Dot size is not scaled, and OnDestroy restores
        /// range 10.
        /// </summary>
        private void ConfigVFX(float range)
        {
            var particle1 = flamePrefab.transform.GetChild(0).GetComponent<ParticleSystem>();
            var particle2 = flamePrefab.transform.GetChild(1).GetComponent<ParticleSystem>();
            var particle3 = flamePrefab.transform.GetChild(2).GetComponent<ParticleSystem>();
            var particle4 = flamePrefab.transform.GetChild(3).GetComponent<ParticleSystem>();
            var particle5 = flamePrefab.transform.GetChild(4).GetComponent<ParticleSystem>();

            float2 resultFireSeedSpeed = new float2(originVfxParameters.fireSeedSpeed.x / vfxDefaultRange * range,
                originVfxParameters.fireSeedSpeed.y / vfxDefaultRange * range);
            float2 resultFireSeedStartSize = new float2(originVfxParameters.fireSeedStartSize.x / vfxDefaultRange * range,
                originVfxParameters.fireSeedStartSize.y / vfxDefaultRange * range);
            float resultFireSpeed = originVfxParameters.fireSpeed / vfxDefaultRange * range;
            float2 resultFireStartSize = new float2(originVfxParameters.fireStartSize.x / vfxDefaultRange * range,
                originVfxParameters.fireStartSize.y / vfxDefaultRange * range);
            float resultSmokeSpeed = originVfxParameters.smokeSpeed / vfxDefaultRange * range;
            float2 resultSmokeStartSize = new float2(originVfxParameters.smokeStartSize.x / vfxDefaultRange * range,
                originVfxParameters.smokeStartSize.y / vfxDefaultRange * range);
            float2 resultDotSpeed = new float2(originVfxParameters.dotSpeed.x / vfxDefaultRange * range,
                originVfxParameters.dotSpeed.y / vfxDefaultRange * range);
            float2 resultDotStartSize = new float2(originVfxParameters.dotSize.x,
                originVfxParameters.dotSize.y);
            var resultDistortSpeed = originVfxParameters.distortSpeed / vfxDefaultRange * range;
            var resultDistortSize = originVfxParameters.distortSize / vfxDefaultRange * range;

            ConfigVfxByRange(particle1, resultFireSeedSpeed.x, resultFireSeedSpeed.y, resultFireSeedStartSize.x,
                resultFireSeedStartSize.y);
            ConfigVfxByRange(particle2, resultFireSpeed, resultFireSpeed, resultFireStartSize.x, resultFireStartSize.y,
                true);
            ConfigVfxByRange(particle5, resultDistortSpeed, resultDistortSpeed, resultDistortSize, resultDistortSize,
                true);
            ConfigVfxByRange(particle3, resultSmokeSpeed, resultSmokeSpeed, resultSmokeStartSize.x,
                resultSmokeStartSize.y, true);
            ConfigVfxByRange(particle4, resultDotSpeed.x, resultDotSpeed.y, resultDotStartSize.x, resultDotStartSize.y);
        }

        /// <summary>
        /// When constan is true, speedMin becomes a constant start speed and speedMax is ignored.
        /// </summary>
        private void ConfigVfxByRange(ParticleSystem ps, float speedMin, float speedMax, float sizeMin, float sizeMax,
            bool constan = false)
        {
            var main1 = ps.main;
            main1.startSize = new ParticleSystem.MinMaxCurve(sizeMin, sizeMax);
            if (constan)
            {
                main1.startSpeed = new ParticleSystem.MinMaxCurve(speedMin);
            }
            else
            {
                main1.startSpeed = new ParticleSystem.MinMaxCurve(speedMin, speedMax);
            }
        }
        
        private void OnDestroy()
        {
            ConfigVFX(vfxDefaultRange);
        }

        #endregion

        /// <summary>
        /// Seconds before the second particle emit of each shot.
        /// </summary>
        [SerializeField] private float flameVfxDelay = 0.05f;
        [SerializeField] private float maxDistanceAnchor = 4.5f;
        /// <summary>
        /// Distance bounds that CustomAnchoringSpeedSimulation maps onto 0..1 before it evaluates
        /// the curve.
        /// </summary>
        [SerializeField] private float minDistanceAnchor = 2f;
        /// <summary>
        /// Fraction of the default anchor speed used at the curve's minimum; 0.083333 of 12 is 1.
        /// </summary>
        [SerializeField] private float customMinSpeedSimulationPercent = 0.083333f;



        /// <summary>
        /// Particle values authored for range 10, which ConfigVFX rescales.
        /// </summary>
        [Serializable]
        public class VFXFlameWandOrigiParameters
        {
            public float2 fireSeedSpeed;
            public float fireSpeed;
            public float smokeSpeed;
            public float2 dotSpeed;
            public float2 fireSeedStartSize;
            public float2 fireStartSize;
            public float2 smokeStartSize;
            public float2 dotSize;
            public float distortSpeed;
            public float distortSize;
        }
    }
}
