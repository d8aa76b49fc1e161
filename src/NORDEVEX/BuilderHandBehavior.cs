/*
 * Drives a melee weapon that alternates a sweep on even attack counts with a slam on odd ones,
 * moving a separately instantiated hand model along each pattern's slash curve. GetCustomRenderer
 * creates the hand, Setup makes its transform the weapon's attack transform, and Update copies the
 * hand's pose back onto the original attack transform each frame. Before each swing, the distance
 * to the target sets that pattern's range, scale, anchor distance and pivot height.
 * UpdateWeaponTransOnCurve then combines these with live or cached hero positions to place the
 * weapon and its trail. On attack trigger 1, slams also spawn a short-lived bonus damage entity
 * and an optional pooled explosion effect.
 */
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Serialization;
using VContainer;
using static Unity.Mathematics.math;

namespace NORDEVEX
{
    /// <summary>
    /// Each paired Sweep/Slam field is chosen per attack by isSweep. The fields prefixed current
    /// are filled by ConfigAttack and read during the swing, so they hold the values from the last
    /// configured attack of each pattern.
    /// </summary>
    public class BuilderHandBehavior : MeleeWeaponBehavior
    {
        private enum PatternDebug
        {
            Alternate,
            Sweep,
            Slam,
        }
        
        /// <summary>
        /// x and y bound the incoming range in CustomWeaponRange, which remaps that span onto z..w.
        /// The z..w span is also the clamp for the measured target distance in ConfigAttack and the
        /// input span for the scale, anchor, arc and pivot-height remaps. With the defaults, an
        /// incoming range of 11.5 gives t = 8.5 / 17 = 0.5, so the returned range is 4.8 + 0.5 ×
        /// 1.8 = 5.7.
        /// </summary>
        [SerializeField] private float4 sweepRange = new(3, 20, 4.8f, 6.6f);
        [SerializeField] private float4 slamRange = new(3, 20, 4.8f, 6.6f);
        
        /// <summary>
        /// Hand scale at the near (z) and far (w) ends of the range. The slam x value is also the
        /// divisor that turns the slam scale into the bonus-effect scale factor in AttackTrigger.
        /// </summary>
        [FormerlySerializedAs("weaponScale")] [SerializeField] private float2 weaponScaleSweep = new(2, 3.3f);
        [SerializeField] private float2 weaponScaleSlam = new(2, 3.3f);
        
        /// <summary>
        /// Multiplies the distance-anchor curve and is interpolated over z..w like the weapon
        /// scale; the defaults give 1 at 4.8 and 2 at 6.6.
        /// </summary>
        [FormerlySerializedAs("distanceAnchorMultiplier")] [SerializeField] private float2 distanceAnchorSweepMultiplier = new(1, 2f);
        [SerializeField] private float2 distanceAnchorSlamMultiplier = new(1, 2f);
        
        /// <summary>
        /// Evaluated at curve time x to add yaw inside the slash frame. The sweep value is further
        /// scaled by currentMultiplierDecreaseArcSweep when enableDecreaseArcSweep is set.
        /// </summary>
        [FormerlySerializedAs("yRotCurve")] [SerializeField] private AnimationCurve yRotCurveSweep;
        [SerializeField] private AnimationCurve yRotCurveSlam;
        
        [FormerlySerializedAs("rotationWeaponAxisZ")] [SerializeField] private float rotationWeaponAxisZSweep = 0;
        [SerializeField] private float rotationWeaponAxisZSlam = 0;
        
        [FormerlySerializedAs("offsetRotationSlash")] [SerializeField] private Vector3 offsetRotationSweep;
        [SerializeField] private Vector3 offsetRotationSlam;
        
        /// <summary>
        /// Passed to the weapon through SetOffsetRotMatrix at the start of each attack, chosen by
        /// pattern.
        /// </summary>
        [SerializeField] private Vector3 offsetRotMatrixSweep = new Vector3(0, -20, 0);
        [SerializeField] private Vector3 offsetRotMatrixSlam = new Vector3(0, 30, 0);
        
        /// <summary>
        /// Evaluated at curve time x to push the hand forward from the curve point along its own
        /// facing. The same result also offsets and sizes the trail.
        /// </summary>
        [FormerlySerializedAs("curveDistanceAnchor")] [SerializeField] private AnimationCurve curveDistanceAnchorSweep;
        [SerializeField] private AnimationCurve curveDistanceAnchorSlam;
        
        [SerializeField] private ShakeType slamShake = ShakeType.Nope;
        [SerializeField] private ShakeType slamBonusShake = ShakeType.Nope;
        
        /// <summary>
        /// Slash parameters for slams; sweeps use the weapon's own cached parameters, read in
        /// Setup.
        /// </summary>
        [SerializeField] private CachedSlashAttack slamParams;

        [SerializeField] private ShakeType sweepShake;
        
        [SerializeField] private float forceSweepMultiplier = 3f;
        [SerializeField] private float damageSlamMultiplier = 1.5f;
        /// <summary>
        /// Angle in degrees used twice for slams: it rotates the swing origin around the target
        /// point about Y, and it rolls the slash rotation about Z.
        /// </summary>
        [SerializeField] private float offsetRotationMatrixSlam = 14f;
        
        [SerializeField] private BuilderHandBehavior.PatternDebug patternDebug;
        
        /// <summary>
        /// The anticipation and attack follow flags decide whether the swing origin tracks the hero
        /// live or uses a cached position. When neither flag is set, OnBeginAttack caches the
        /// position up front.
        /// </summary>
        [SerializeField] private bool followInAnticPhaseSweep;
        [SerializeField] private bool followInAttackPhaseSweep;
        /// <summary>
        /// Normalized curve time after which partial follow freezes the origin at the hero's
        /// position at that moment. It only applies when followInAttackPhaseSweepPart and both
        /// follow flags are set.
        /// </summary>
        [SerializeField] [Range(0, 1)] private float timeNormalizeStopFollowSweep = 0.85f;
        [SerializeField] private bool followInAttackPhaseSweepPart;

        [SerializeField] private bool followInAnticPhaseSlam;
        [SerializeField] private bool followInAttackPhaseSlam;
        [SerializeField] [Range(0, 1)] private float timeNormalizeStopFollowSlam = 0.85f;
        [SerializeField] private bool followInAttackPhaseSlamPart;

        /// <summary>
        /// When set, ConfigAttack samples curveDecreaseArcSweep by range, and the result scales the
        /// sweep's yaw curve.
        /// </summary>
        [SerializeField] private bool enableDecreaseArcSweep = true;
        [SerializeField] private AnimationCurve curveDecreaseArcSweep;

        /// <summary>
        /// The slam pivot height is lerped between x and y by curveYPivotTranslationSlam, evaluated
        /// at the normalized slam range. This height replaces the curve's own pivot height.
        /// </summary>
        [SerializeField] private Vector2 yPivotTranslationSlam = new Vector2(1.2f, 1.6f);
        [SerializeField] private AnimationCurve curveYPivotTranslationSlam;
        
        /// <summary>
        /// Fraction of the anchor distance by which the trail is pushed forward from the swing
        /// origin.
        /// </summary>
        [SerializeField] private float distanceScaleTrailForwardSweep = 0.25f;
        [SerializeField] private float distanceScaleTrailForwardSlam = 0.25f;
        
        /// <summary>
        /// Trail scale is this value times the anchor distance, times the anchor-scale curve at x,
        /// times the by-range curve at the normalized actual range.
        /// </summary>
        [SerializeField] private float scaleTrailSweepAnchor = 0.25f;
        [SerializeField] private float scaleTrailSlamAnchor = 0.25f;
        
        [SerializeField] private AnimationCurve curveScaleTrailSweepAnchor;
        [SerializeField] private AnimationCurve curveScaleTrailSlamAnchor;
        
        [SerializeField] private AnimationCurve curveScaleTrailSweepByRange;
        [SerializeField] private AnimationCurve curveScaleTrailSlamByRange;
        
        [SerializeField] private BuilderHandController builderHandControllerPrefab;
        
        [SerializeField] private float offsetYTrailSweep = 0.2f;
        
        [SerializeField] private AudioBundle sweepBundle;
        [SerializeField] private AudioBundle slamBundle;
        
        /// <summary>
        /// When set, Setup re-aims the item's mounting yaw relative to its grandparent and adds a
        /// random yaw drawn between x and y.
        /// </summary>
        [SerializeField] private bool modifyRotationMounting = true;
        [SerializeField] private Vector2 rotationMounting = Vector2.zero;
        
        [SerializeField] private GameObject castingEntityPrefab;
        [SerializeField] private GameObject explosionPrefab;
        /// <summary>
        /// scaleFxMatchingEntity multiplies the range scale for the explosion effect only. The pin
        /// values fix the world Y of the effect and of the bonus entity. distanceForwardExplosionFx
        /// is scaled by range, and a negative value moves the effect back along the slam's facing.
        /// </summary>
        [SerializeField] private float scaleFxMatchingEntity = 1f;
        [SerializeField] private float pinYPositionFx = 0.1f;
        [SerializeField] private float durationExplosionFx = 0.63f;
        [SerializeField] private float distanceForwardExplosionFx = -0.35f;
        
        [SerializeField] private float pinYPositionEntity = 1;
        /// <summary>
        /// Used as both lifetime and totalLifetime of the bonus entity.
        /// </summary>
        [SerializeField] private float lifetimeBonusAttack = 0.25f;
        /// <summary>
        /// Read when attack trigger 2 arrives, to disable the weapon's own attack entity.
        /// </summary>
        [SerializeField] private bool turnOffAttackEntityWhenSpawnExplosion = true;
        [SerializeField] private bool scaleFxExplosionAndEntityByRange = true;
        
        [Inject] private IHeroPositionProvider _heroPositionProvider;
        [Inject] protected IWeaponStatProvider _statProvider;
        [Inject] private ICharacterActor _characterActor;
        [Inject] private IEntityPropProvider _entityPropProvider;
        
        private StandardMeleeWeapon meleeWeapon;
        private ItemTransformBlend itemTransformBlend;
        
        private BuilderHandController builderHandController;

        /// <summary>
        /// True only when following in both phases, which is the precondition for the
        /// partial-follow freeze in UpdateWeaponTransOnCurve.
        /// </summary>
        public bool FollowSweepPartial => followInAnticPhaseSweep && followInAttackPhaseSweep;
        public bool FollowSlamPartial => followInAnticPhaseSlam && followInAttackPhaseSlam;
        public bool UseExplosionFx => explosionPrefab != null;
        
        /// <summary>
        /// The transform the weapon used before Setup replaced it with the hand's. Update keeps it
        /// posed like the hand, and PreShutdown restores it.
        /// </summary>
        private Transform originalAttackTransform;
        
        /// <summary>
        /// Range returned by CustomWeaponRange. The Actually pair below holds the measured target
        /// distance clamped into z..w, which drives every range-based remap.
        /// </summary>
        private float currentSweepRange;
        private float currentSlamRange;
        
        private float currentSweepWeaponScale;
        private float currentSlamWeaponScale;
        
        private float currentMultiplierSweepDistanceAnchor;
        private float currentMultiplierSlamDistanceAnchor;

        private float currentSweepRangeActually;
        private float currentSlamRangeActually;
        
        private BoxColliderDynamic boxColliderDynamic;
        
        private EntityManager entityManager;
        private Entity attackEntityBonus;

        /// <summary>
        /// An even AttackCount means sweep. Set in OnBeginAttack and read by most callbacks.
        /// </summary>
        private bool isSweep;
        
        /// <summary>
        /// Attack target point from HandlePositionAttack; the slam origin rotates around it.
        /// </summary>
        private Vector3 targetPos;
        /// <summary>
        /// Hero position frozen for a phase that does not follow; cleared in OnEndAction so the
        /// next action captures a new one. The FollowSweep and FollowSlam variants hold the
        /// partial-follow freeze point and are set at most once per action.
        /// </summary>
        private Vector3? heroPosCached;
        private Vector3? heroPosCachedFollowSweep;
        private Vector3? heroPosCachedFollowSlam;
        
        private CachedSlashAttack sweepParams;
        /// <summary>
        /// Computed by ConfigAttack from the sweep range, and only refreshed while
        /// enableDecreaseArcSweep is set.
        /// </summary>
        private float currentMultiplierDecreaseArcSweep;
        private float currentYPivotTranslationSlam;
        
        /// <summary>
        /// Last slam trail info, used by AttackTrigger for the effect's facing. When it is null,
        /// the attack transform's rotation is used instead.
        /// </summary>
        WeaponTrailInfo trailInfoSlam;
        
        private ColliderCachetor colliderCachetor;
        
        /// <summary>
        /// Time scale from the last anticipation start, reused when the attack state starts the
        /// hand's swing animation.
        /// </summary>
        float sequenceTimeScale = 1;
        
        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);  
            
            meleeWeapon = weaponPlayer as StandardMeleeWeapon;

            // The behavior only supports StandardMeleeWeapon; any other item throws here.
            if (meleeWeapon == null)
            {
                throw new ArgumentNullException();
            }
            
            // These subscriptions are removed in Shutdown. OnEndAction resets the cached
            // positions, and OnBeginAction clears the explosion point between actions.
            meleeWeapon.OnAttackState += HandleAttackState;
            meleeWeapon.OnEndAction += OnEndAction;
            meleeWeapon.OnBeginAction += OnBeginAction;
            
            // builderHandController is only set by GetCustomRenderer, so the attack transform is
            // swapped to the hand only if that ran before Setup. The original transform is kept
            // for Update and PreShutdown.
            if (meleeWeapon.AttackTransform && builderHandController)
            {  
                originalAttackTransform = meleeWeapon.AttackTransform;
                meleeWeapon.AttackTransform = builderHandController.transform;
            }
            
            if (builderHandController)
            {
                // The hand starts hidden.
                builderHandController.gameObject.SetActive(false);
            }

            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            
            // Sweeps reuse the weapon's slash parameters; slams use the serialized slamParams.
            sweepParams = meleeWeapon.CachedSlashAttackParam();

            // Captures the attack entity's default box so that ChangeNativeColliderSize can later
            // resize from it. The original transform's X scale is the reference.
            boxColliderDynamic = new BoxColliderDynamic();
            boxColliderDynamic.GetDefaultBoxGeometry(entityManager, meleeWeapon.AttackEntity, originalAttackTransform.localScale.x);

            if (modifyRotationMounting)
            {
                // Any failure in the slot lookup or the parent chain is logged, and the rest of
                // Setup continues.
                try
                {
                    var itemTransform = _statProvider.GetMountingSlot(meleeWeapon.InstancedItem).ItemTransform;
                    var parentRotation = itemTransform.parent.parent.localRotation;
                    var currentRotation = itemTransform.localRotation;
                    // Yaw becomes 90 minus the grandparent's local yaw, keeping X and Z; for
                    // example, a grandparent yaw of 30 gives 60. A random extra yaw in
                    // [rotationMounting.x, rotationMounting.y] is then applied on top.
                    itemTransform.localRotation = Quaternion.Euler(currentRotation.eulerAngles.x, -parentRotation.eulerAngles.y + 90, currentRotation.eulerAngles.z);
                    itemTransform.localRotation *= Quaternion.Euler(0, UnityEngine.Random.Range(rotationMounting.x,rotationMounting.y) , 0);
                }
                catch (Exception e)
                {
                    Debug.Log(e.Message + " - " + e.Source);
                }
            }
            
            // Converted once here, then instantiated per slam in SpawnBonusCastingEntity.
            attackEntityBonus = _entityPropProvider.ConvertEntity(castingEntityPrefab);

            colliderCachetor = new ColliderCachetor();
        }
        
        /// <summary>
        /// Called with the pattern choice right after it is computed in OnBeginAttack and
        /// CustomWeaponRange. The empty body leaves the choice unchanged.
        /// </summary>
        public void PatternDebuging(ref bool isSweep)
        {
        }

        public override void OnBeginAttack()
        {
            if (!meleeWeapon)
            {
                return;
            }
            
            // Parity alternation: counts 0, 2 and 4 sweep; counts 1, 3 and 5 slam.
            isSweep = meleeWeapon.AttackCount % 2 == 0;
            
            PatternDebuging(ref isSweep);

            meleeWeapon.SetSlashCurve(isSweep ? sweepParams : slamParams);
            meleeWeapon.SetOffsetRotMatrix(isSweep ? offsetRotMatrixSweep : offsetRotMatrixSlam);
            
            // With no following in either phase, the origin is frozen now for the whole swing.
            // Other flag combinations capture the position later in HandleAttackState or keep it
            // live.
            if (isSweep)
            {
                if (!followInAttackPhaseSweep && !followInAnticPhaseSweep)
                {
                    heroPosCached = _heroPositionProvider.TargetPosition3;
                }
            }
            else
            {
                if (!followInAttackPhaseSlam && !followInAnticPhaseSlam)
                {
                    heroPosCached = _heroPositionProvider.TargetPosition3;
                }
            }
        }

        public override void PreShutdown()
        {
            if (meleeWeapon)
            {
                // Gives the weapon back its original attack transform before Shutdown destroys the
                // hand.
                meleeWeapon.AttackTransform = originalAttackTransform;
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
            
            // meleeWeapon is not null-checked here, so Shutdown expects Setup to have succeeded.
            meleeWeapon.OnAttackState -= HandleAttackState;
            meleeWeapon.OnEndAction -= OnEndAction;
            meleeWeapon.OnBeginAction -= OnBeginAction;
            
            if (builderHandController)
            {
                Destroy(builderHandController.gameObject);
                builderHandController = null;
            }
            
            trailInfoSlam = null;
        }

        public override void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
            // Triggers are only handled for slams.
            if (isSweep)
            {
                return;
            }
            
            if (!meleeWeapon)
            {
                return;
            }
            
            // FX DMG BONUS
            if (trigger.triggerID == 1)
            {
                // The facing comes from the last slam trail rotation, or from the attack transform
                // if there is none. It is passed through toY(0), and normalizesafe falls back to
                // math.forward() for a zero-length result.
                float3 multInverseTrailRot = ((trailInfoSlam?.rotation ?? meleeWeapon.AttackTransform.rotation) * Vector3.forward).toY(0).normalizesafe(math.forward());
                quaternion lookRotation = (quaternion)quaternion.LookRotationSafe(multInverseTrailRot, math.up());
                
                // Scale factor relative to the near-range slam scale. With defaults, a slam scale
                // of 2.65 gives 2.65 / 2 = 1.325, and the minimum-range scale gives 1.
                float scale = currentSlamWeaponScale / weaponScaleSlam.x;
                
                // Prefers the slam curve end point computed in UpdateWeaponTransOnCurve, otherwise
                // the trigger's attack position. It is then shifted along the facing by
                // distanceForwardExplosionFx × scale; for example, −0.35 × 1.325 ≈ −0.46 moves it
                // backward.
                var positionFx = (posTriggerExplosion ?? (Vector3)(triggerData.attackPosition)) + (Vector3)multInverseTrailRot * (distanceForwardExplosionFx * scale);
                var heroPos = _heroPositionProvider.TargetPosition3.toPinnedY();

                if (explosionPrefab)
                {
                    Vector3 vectorTemp = positionFx;
                    vectorTemp.y = pinYPositionFx;
                    
                    // The pooled instance is placed after retrieval and queued to return to the
                    // pool after durationExplosionFx seconds.
                    var fxPrefab = PoolManager.GetPool(explosionPrefab).RetrieveObject(Vector3.zero, Quaternion.identity, null);
                    fxPrefab.transform.position = vectorTemp;
                    fxPrefab.transform.rotation = lookRotation;
                    
                    if (scaleFxExplosionAndEntityByRange)
                    {
                        fxPrefab.transform.localScale = Vector3.one * (scale * scaleFxMatchingEntity);
                    }

                    DelayedPoolManager.Instance.AddToPoolLater(fxPrefab, durationExplosionFx);
                }
              
                // The entity uses the same XZ as the effect but its own pinned height.
                var positionTemp = (float3)positionFx;
                positionTemp.y = pinYPositionEntity;

                // The hero position becomes the knockback origin of the bonus hit.
                SpawnBonusCastingEntity(heroPos, positionTemp, lookRotation, scale);
                
                _characterActor.ShakeSingle(slamBonusShake);
            }

            // TURN OFF ENTITY IF EXPLOSION IS ACTIVED
            if (trigger.triggerID == 2)
            {
                if (turnOffAttackEntityWhenSpawnExplosion)
                {
                    TurnOffAttackEntity();   
                }
            }
        }

        private void TurnOffAttackEntity()
        {
            entityManager.SetEnabled(meleeWeapon.AttackEntity, false);
        }

        /// <summary>
        /// Builds one pass-through, manually driven hit entity from the converted prefab at the
        /// given pose. It takes stats from the weapon's provider, applies the slam damage
        /// multiplier, disables multihit and sets a fixed lifetime.
        /// PostprocessBehaviorAttackComponent runs on the component before it is written to the
        /// entity. The cylinder collider is then resized by scale when that option is enabled.
        /// </summary>
        private void SpawnBonusCastingEntity(float3 forceOrigin, float3 position, quaternion rot, float scale)
        {
            var bonusEntity = entityManager.Instantiate(attackEntityBonus);

            entityManager.SetComponentData(bonusEntity, new Translation()
            {
                Value = position
            });
            
            entityManager.SetComponentData(bonusEntity, new Rotation()
            {
                Value = rot
            });
            
            var weaponStatProvider = weapon.WeaponStatProvider;
            var inventoryWeaponData = weapon.WeaponData;
            var instancedItem = weapon.InstancedItem;

            var comp = new AttackComponent
            {
                weapon = inventoryWeaponData.ItemID,
                itemInstanceID = instancedItem.InstanceID,
                impactType = ImpactType.PassImpact,
                alwayPassthrough = true,
                passthroughCount = 0,
                manually = true
            };
            
            comp.damage = weaponStatProvider.GetWeaponDamage(inventoryWeaponData, instancedItem.Rarity, instancedItem) * damageSlamMultiplier;
            comp.force = weaponStatProvider.GetWeaponKnockback(inventoryWeaponData, instancedItem.Rarity);
            comp.forceOrigin = forceOrigin;
            
            comp.critChance = weaponStatProvider.GetWeaponCritChance(inventoryWeaponData, instancedItem.Rarity, instancedItem);
            comp.critModifier = weaponStatProvider.GetWeaponCritModifier(inventoryWeaponData, instancedItem.Rarity, instancedItem);
            comp.multihit = false;
            
            PostprocessBehaviorAttackComponent(ref comp);
            
            entityManager.SetComponentData(bonusEntity, comp);
            
            entityManager.SetComponentData(bonusEntity, new LifeTimeComponent()
            {
                lifetime = lifetimeBonusAttack,
                totalLifetime = lifetimeBonusAttack,
                keepAlive = false
            });

            if (scaleFxExplosionAndEntityByRange)
            {
                colliderCachetor.UpdateCylinderColliderScale(entityManager, bonusEntity, scale);
            }
        }
        
        /// <summary>
        /// A sweep multiplies force by forceSweepMultiplier, so a force of 10 becomes 30 with the
        /// default; a slam multiplies damage by 1.5 instead. SetForceOrigin then writes the
        /// pattern's origin into the attack entity's own component.
        /// </summary>
        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            if (isSweep)
            {
                attackComponent.shakeType = sweepShake;
                attackComponent.force *= forceSweepMultiplier;
            }
            else
            {
                
                attackComponent.shakeType = slamShake;
                attackComponent.damage *= damageSlamMultiplier;
            }
            SetForceOrigin();
        }
        
        /// <summary>
        /// When the current pattern follows during anticipation, the blender keeps updating its
        /// target; otherwise it holds it. The blender is kept so that HandleAttackState can restore
        /// it on Finish.
        /// </summary>
        public override void CustomBlender(ItemTransformBlend blender)
        {
            if ((followInAnticPhaseSweep && isSweep) || (followInAnticPhaseSlam && !isSweep))
            {
                blender.UpdateTarget = true;
            }
            else
            {
                blender.UpdateTarget = false;
            }

            itemTransformBlend = blender;
            SetBlenderApplyWeightLargeAngle(true);
        }
        
        private void SetBlenderApplyWeightLargeAngle(bool value)
        {
            if (itemTransformBlend != null)
            {
                itemTransformBlend.EnableApplyWeightLargeAngle = value;
            }
        }

        private void OnBeginAction()
        {
            posTriggerExplosion = null;
        }
        
        /// <summary>
        /// Returns the hand to idle and drops every cached hero position and the explosion point,
        /// so the next action starts fresh.
        /// </summary>
        private void OnEndAction()
        {
            if (builderHandController)
            {
                builderHandController.SetIdle();
            }

            heroPosCached = null;
            heroPosCachedFollowSlam = null;
            heroPosCachedFollowSweep = null;

            posTriggerExplosion = null;
        }

        private void HandleAttackState(AttackState attackState)
        {
            if (attackState == AttackState.Attack)
            {
                if (builderHandController && meleeWeapon)
                {
                    if (isSweep)
                    {
                        // Swing animation speed comes from the pattern's attack speed and the time
                        // scale stored at anticipation start.
                        builderHandController.SetMultiplierSweep(sweepParams.timingProfileCached.attackSpeed, sequenceTimeScale);
                        builderHandController.SetSweep();
                    }
                    else
                    {
                        builderHandController.SetMultiplierSlam(slamParams.timingProfileCached.attackSpeed, sequenceTimeScale);
                        builderHandController.SetSlam();
                    }   
                }
                
                // Anticipation-only follow: the origin tracked the hero during anticipation and is
                // frozen now for the attack phase.
                if (isSweep)
                {
                    if (!followInAttackPhaseSweep && followInAnticPhaseSweep)
                    {
                        heroPosCached = _heroPositionProvider.TargetPosition3;
                    }
                }
                else
                {
                    if (!followInAttackPhaseSlam && followInAnticPhaseSlam)
                    {
                        heroPosCached = _heroPositionProvider.TargetPosition3;
                    }
                }
            }

            // At finish, the blender is set back to updating its target with large-angle weighting
            // off, and then released.
            if (attackState == AttackState.Finish)
            {
                if (itemTransformBlend != null)
                {
                    itemTransformBlend.UpdateTarget = true;
                }
                SetBlenderApplyWeightLargeAngle(false);
                itemTransformBlend = null;
            }
        }
        
        public override Renderer GetCustomRenderer()
        {
            // Creates the hand that Setup adopts as the attack transform, and returns its renderer
            // to the caller.
            builderHandController = Instantiate(builderHandControllerPrefab, Vector3.zero, Quaternion.identity);
            return builderHandController.Renderer;
        }

        private void Update()
        {
            // The hand is animated, so each frame its world pose is copied onto the original
            // attack transform, with lossyScale applied as the local scale.
            if (builderHandController && meleeWeapon && meleeWeapon.AttackTransform)
            {
                originalAttackTransform.transform.position = builderHandController.transform.position;
                originalAttackTransform.transform.rotation = builderHandController.transform.rotation;
                originalAttackTransform.transform.localScale = builderHandController.transform.lossyScale;
            }
        }
        
        public override void OnStartAnticipate(float duration, float sequenceTimeScale)
        {
            if (builderHandController)
            {
                // Stored only when the hand exists.
                this.sequenceTimeScale = sequenceTimeScale;
                if (isSweep)
                {
                    builderHandController.SetMultiplierAnticipateSweep(duration, sequenceTimeScale);
                    builderHandController.SetAnticipateSweep();
                }
                else
                {
                    builderHandController.SetMultiplierAnticipateSlam(duration, sequenceTimeScale);
                    builderHandController.SetAnticipateSlam();
                }
            }
        }

        public override void OnStartBlendback(float duration, float sequenceTimeScale)
        {
            if (builderHandController)
            {
                if (isSweep)
                {
                    builderHandController.SetMultiplierSweepBlendback(duration, sequenceTimeScale);
                    builderHandController.SetSweepBlendback();
                }
                else
                {
                    builderHandController.SetMultiplierSlamBlendback(duration, sequenceTimeScale);
                    builderHandController.SetSlamBlendback();
                }
            }
        }

        public override bool UseProcBehavior()
        {
            return true;
        }

        Vector3? posTriggerExplosion;

        /// <summary>
        /// Places the hand for curve time x and fills trailInfo. It picks an origin (live hero,
        /// cached position or partial-follow freeze point) and, for slams, rotates that origin
        /// around targetPos. It then builds a TRS frame at the origin plus the pivot translation,
        /// transforms the curve sample, adds yaw and pushes the hand forward by the anchor
        /// distance. The force origin is refreshed while following, and the trail is placed and
        /// scaled from the same distance.
        /// </summary>
        public override void UpdateWeaponTransOnCurve(float x, Quaternion slashRot, 
            ref WeaponTrailInfo trailInfo)
        {
            // Negative times are clamped to 0; x is not clamped at the top.
            if (x < 0)
            {
                x = 0;
            }
            
            var _sweepParams = isSweep ? sweepParams : slamParams;

            var _offsetRotation = isSweep ? offsetRotationSweep : offsetRotationSlam;
            var _weaponRange = isSweep ? new Vector2(sweepRange.z, sweepRange.w) : new Vector2(slamRange.z, slamRange.w);
            
            var _yRotCurve = isSweep ? yRotCurveSweep : yRotCurveSlam;
            var _curveDistanceAnchor = isSweep ? curveDistanceAnchorSweep : curveDistanceAnchorSlam;
            var _curveScaleTrailAnchor = isSweep ? curveScaleTrailSweepAnchor : curveScaleTrailSlamAnchor;
            var _curveScaleTrailByRange = isSweep ? curveScaleTrailSweepByRange : curveScaleTrailSlamByRange;
            
            var _multiplierDistanceAnchor = isSweep ? currentMultiplierSweepDistanceAnchor : currentMultiplierSlamDistanceAnchor;
            var _rotationWeaponAxisZ = isSweep ? rotationWeaponAxisZSweep : rotationWeaponAxisZSlam;

            var _distanceForwardTrail = isSweep ? distanceScaleTrailForwardSweep : distanceScaleTrailForwardSlam;
            var _scaleTrailAnchor = isSweep ? scaleTrailSweepAnchor : scaleTrailSlamAnchor;
            var _currentWeaponRangeActually = isSweep ? currentSweepRangeActually : currentSlamRangeActually;
            
            var sample = _sweepParams.slashCurveCached.Sample(x);

            var heroPos = _heroPositionProvider.TargetPosition3;
            var originLoc = heroPos;
            
            // The phase decides which follow flag applies; any state other than Anticipate counts
            // as the attack phase.
            bool isAnticipate = meleeWeapon.AttackState == AttackState.Anticipate;
            
            if (isSweep)
            {
                if (isAnticipate)
                {
                    // When anticipation does not follow, the cached origin is used if one exists;
                    // otherwise the origin stays live.
                    if (!followInAnticPhaseSweep && heroPosCached.HasValue)
                    {
                        originLoc = heroPosCached.Value;
                    }   
                }
                else
                {
                    if (!followInAttackPhaseSweep)
                    {
                        if (heroPosCached.HasValue)
                        {
                            originLoc = heroPosCached.Value;
                        }
                    }
                    
                    // Partial follow: the origin tracks the hero live until x first exceeds
                    // timeNormalizeStopFollowSweep, then freezes at the hero's position at that
                    // step. For example, with 0.85 the freeze happens on the first step past 0.85.
                    if (followInAttackPhaseSweepPart && FollowSweepPartial)
                    {
                        if (!heroPosCachedFollowSweep.HasValue && x > timeNormalizeStopFollowSweep)
                        {
                            heroPosCachedFollowSweep = heroPos;
                        }
                    }
                    
                    // Once set, the freeze point overrides any other origin for the rest of the
                    // action.
                    if (heroPosCachedFollowSweep.HasValue)
                    {
                        originLoc = heroPosCachedFollowSweep.Value;
                    }
                }
            }
            else
            {
                if (isAnticipate)
                {
                    if (!followInAnticPhaseSlam)
                    {
                        if (heroPosCached.HasValue)
                        {
                            originLoc = heroPosCached.Value;
                        }
                    }
                }
                else
                {
                    if (!followInAttackPhaseSlam)
                    {
                        if (heroPosCached.HasValue)
                        {
                            originLoc = heroPosCached.Value;
                        }
                    }
                    
                    if (followInAttackPhaseSlamPart && FollowSlamPartial)
                    {
                        if (!heroPosCachedFollowSlam.HasValue && x > timeNormalizeStopFollowSlam)
                        {
                            heroPosCachedFollowSlam = heroPos;
                        }
                    }
                    
                    if (heroPosCachedFollowSlam.HasValue)
                    {
                        originLoc = heroPosCachedFollowSlam.Value;
                    }
                }
            }

            // final rotation
            if (!isSweep)
            {
                // Rotates the offset from targetPos to the origin by offsetRotationMatrixSlam
                // degrees about Y and replaces only X and Z of the origin, so its height is kept.
                // With 14 degrees, the slam pivot swings 14 degrees around the target, and the
                // slash frame is rolled by the same angle.
                Vector3 vectorToAnchorPoint =  originLoc.ToPinnedY() - targetPos.ToPinnedY();
                Vector3 rotatedVector =  Quaternion.Euler(0, offsetRotationMatrixSlam, 0) * vectorToAnchorPoint;
                Vector3 finalOriginLoc = targetPos.ToPinnedY() + rotatedVector;
                originLoc.x = finalOriginLoc.x;
                originLoc.z = finalOriginLoc.z;
                slashRot *= Quaternion.Euler(0, 0, offsetRotationMatrixSlam);
            }
            
            // Slams replace the pivot height with the range-based value from ConfigAttack.
            var pivotTranslation = originLoc + (float3)_sweepParams.curveConfigurationCached.pivotTranslation;
            if (!isSweep)
            {
                pivotTranslation.y = currentYPivotTranslationSlam;
            }
            
            // Curve samples are in slash space; the TRS frame places them around the pivot.
            var matrix = Matrix4x4.TRS(pivotTranslation, slashRot, Vector3.one); //matrix * pos
            Vector3 val = matrix.MultiplyPoint3x4(sample);

            // Sweep yaw is scaled by the range-based arc multiplier; for example, a curve value of
            // 60 with a multiplier of 0.5 gives 30 degrees.
            var yRotCurve = _yRotCurve.Evaluate(x) * ((isSweep && enableDecreaseArcSweep) ? currentMultiplierDecreaseArcSweep : 1);
            Quaternion rot = slashRot * Quaternion.Euler(0, yRotCurve, _rotationWeaponAxisZ) * Quaternion.Euler(_offsetRotation);

            var delta = 0f;
            
            if (meleeWeapon && meleeWeapon.AttackTransform)
            {
                // delta is the anchor distance. It stays 0 when there is no attack transform,
                // which also zeroes the trail offset and scale.
                delta = _curveDistanceAnchor.Evaluate(x) * _multiplierDistanceAnchor;
                meleeWeapon.AttackTransform.position = val + rot * Vector3.forward * delta;
                meleeWeapon.AttackTransform.rotation = rot;
            }
            
            // The force origin is refreshed each step only while the current phase follows the
            // hero.
            if (isAnticipate)
            {
                if ((followInAnticPhaseSweep && isSweep) || (followInAnticPhaseSlam && !isSweep))
                {
                    SetForceOrigin();
                }
            }
            else
            {
                if ((followInAttackPhaseSweep && isSweep) || (followInAttackPhaseSlam && !isSweep))
                {
                    SetForceOrigin();
                }
            }
            
            // The trail sits at the origin, pushed forward by a fraction of delta, at a fixed
            // height. Sweeps use the pivot height plus offsetYTrailSweep; slams use the
            // range-based pivot height.
            var multRot = (rot * Vector3.forward);
            var posTrail = (Vector3)originLoc + multRot * (delta * _distanceForwardTrail);
            
            if (isSweep)
            {
                posTrail.y = _sweepParams.curveConfigurationCached.pivotTranslation.y + offsetYTrailSweep;   
            }
            else
            {
                posTrail.y = currentYPivotTranslationSlam;
            }
            
            trailInfo.position = posTrail;
            // Example with the default slam range: an actual range of 5.7 maps to 0.5 for the
            // by-range curve. With delta 2, scale anchor 0.25 and both curves at 1, the scale is
            // 0.5.
            trailInfo.scale = delta * _scaleTrailAnchor 
                              * _curveScaleTrailAnchor.Evaluate(x) 
                              * _curveScaleTrailByRange.Evaluate(math.unlerp(_weaponRange.x, _weaponRange.y, _currentWeaponRangeActually));
            
            // trailInfo is stored for AttackTrigger's facing. The explosion point reuses this
            // step's matrix and yaw but takes the curve sample and anchor distance at time 1,
            // giving the slam's end position for the current frame.
            if (!isSweep)
            {
                trailInfoSlam = trailInfo;
                
                var sample1 = _sweepParams.slashCurveCached.Sample(1f);
                Vector3 val1 = matrix.MultiplyPoint3x4(sample1);
                var delta1 = 0f;
                Quaternion rot1 = slashRot * Quaternion.Euler(0, yRotCurve, _rotationWeaponAxisZ) * Quaternion.Euler(_offsetRotation);
                
                delta1 = _curveDistanceAnchor.Evaluate(1f) * _multiplierDistanceAnchor;
                
                posTriggerExplosion = val1  + rot1 * Vector3.forward * delta1;
            }
        }

        /// <summary>
        /// Computes the pattern from AttackCount itself rather than reading isSweep. It clamps
        /// originalRange to the pattern's x..y and remaps it to z..w; with defaults, 3 or less
        /// returns 4.8 and 20 or more returns 6.6.
        /// </summary>
        public override float CustomWeaponRange(float originalRange)
        {
            var _isSweep = meleeWeapon.AttackCount % 2 == 0;
            PatternDebuging(ref _isSweep);
            
            if (_isSweep)
            {
                var rangeClamp = math.clamp(originalRange, sweepRange.x, sweepRange.y);
                currentSweepRange = CalculateSweepRange(rangeClamp);
                return currentSweepRange;
            }
            
            var rangeClamp1 = math.clamp(originalRange, slamRange.x, slamRange.y);
            currentSlamRange = CalculateSlamRange(rangeClamp1);
            return currentSlamRange;
        }

        private float CalculateSweepRange(float rangeClamp)
        {
            return math.remap(sweepRange.x, sweepRange.y, sweepRange.z, sweepRange.w, rangeClamp);
        }
        
        private float CalculateSlamRange(float rangeClamp)
        {
            return math.remap(slamRange.x, slamRange.y, slamRange.z, slamRange.w, rangeClamp);
        }

        /// <summary>
        /// Maps a clamped range from z..w onto the pattern's scale pair; with defaults, 4.8 gives
        /// 2, 5.7 gives 2.65 and 6.6 gives 3. It branches on the isSweep field, the same field
        /// ConfigAttack branches on.
        /// </summary>
        private float CalculateWeaponScale(float rangeClamp)
        {
            if (isSweep)
            {
                return math.remap(sweepRange.z, sweepRange.w, weaponScaleSweep.x, weaponScaleSweep.y, rangeClamp);
            }
            
            {
                return math.remap(slamRange.z, slamRange.w, weaponScaleSlam.x, weaponScaleSlam.y, rangeClamp);
            }
        }

        /// <summary>
        /// Returns the slam multiplier when isSweep is false, which is how ConfigAttack's slam
        /// branch uses it. With defaults, 4.8 gives 1 and 5.7 gives 1.5.
        /// </summary>
        private float CalculateMultiplierSweepDistanceAnchor(float rangeClamp)
        {
            if (isSweep)
            {
                return math.remap(sweepRange.z, sweepRange.w, distanceAnchorSweepMultiplier.x, distanceAnchorSweepMultiplier.y, rangeClamp);
            }
            
            return math.remap(slamRange.z, slamRange.w, distanceAnchorSlamMultiplier.x, distanceAnchorSlamMultiplier.y, rangeClamp);
        }

        /// <summary>
        /// Normalizes the range within z..w, reshapes it through the curve, then lerps the height;
        /// with defaults, a curve output of 0.5 gives 1.4.
        /// </summary>
        private float CalculateYPivotTranslationSlam(float rangeClamp)
        {
            var time = math.unlerp(slamRange.z, slamRange.w, rangeClamp);
            var value = curveYPivotTranslationSlam.Evaluate(time);
            return math.lerp(yPivotTranslationSlam.x, yPivotTranslationSlam.y, value);
        }

        /// <summary>
        /// Returns the curve value at the normalized sweep range directly, as the yaw multiplier.
        /// </summary>
        private float CalculateDecreaseArcSweep(float rangeClamp)
        {
            var time = math.unlerp(sweepRange.z, sweepRange.w, rangeClamp);
            return curveDecreaseArcSweep.Evaluate(time);
        }

        /// <summary>
        /// Ignores defaultScale and applies the range-based uniform scale to both the attack
        /// transform and the native collider.
        /// </summary>
        public override void CustomDefaultScale(Vector3 defaultScale)
        {
            if (!meleeWeapon)
            {
                return;
            }
                
            var weaponScale = isSweep ? currentSweepWeaponScale : currentSlamWeaponScale;
            meleeWeapon.AttackTransform.localScale = Vector3.one * weaponScale;
            ChangeNativeColliderSize(weaponScale);
        }
        
        /// <summary>
        /// Records the target for the slam origin rotation and recomputes the range-dependent
        /// values; the position is returned unchanged.
        /// </summary>
        public override Vector3 HandlePositionAttack(Vector3 position)
        {
            targetPos = position;
            ConfigAttack(position);
            return position;
        }

        /// <summary>
        /// Sweeps keep the trail rotation. Slams take modifyAction's result, and any exception
        /// falls back to the unmodified rotation.
        /// </summary>
        public override Quaternion CustomOffsetTrailRotation(Quaternion rotTrail, Func<Quaternion> modifyAction)
        {
            if (isSweep)
            {
                return rotTrail;
            }

            try
            {
                return modifyAction();
            }
            catch
            {
                Debug.Log("NullReferenceException");
                return rotTrail;
                
            }
        }
        
        /// <summary>
        /// Measures the hero-to-target distance, caps it at the weapon's stat range and clamps it
        /// into z..w. It then derives the pattern's scale, anchor multiplier, and arc multiplier or
        /// pivot height. Example with defaults and a stat range of 10: a distance of 12 is capped
        /// to 10, clamped to 6.6 and gives scale 3; a distance of 3 is clamped to 4.8 and gives
        /// scale 2.
        /// </summary>
        private void ConfigAttack(Vector3 targetPos)
        {
            if (!meleeWeapon)
            {
                return;
            }
                
            var heroPos = _heroPositionProvider.TargetPosition3;
            
            // Heights are zeroed so only horizontal distance counts.
            heroPos.y = 0;
            targetPos.y = 0;
            
            var weaponRange = meleeWeapon.WeaponStatProvider.GetWeaponRange(meleeWeapon.WeaponData, meleeWeapon.InstancedItem.Rarity, meleeWeapon.InstancedItem);
            var distance = Vector3.Distance(targetPos, heroPos);

            if (isSweep)
            {
                currentSweepRangeActually = distance < weaponRange ? distance : weaponRange;
                currentSweepRangeActually = math.clamp(currentSweepRangeActually, sweepRange.z, sweepRange.w);
                
                currentSweepWeaponScale = CalculateWeaponScale(currentSweepRangeActually);
                currentMultiplierSweepDistanceAnchor = CalculateMultiplierSweepDistanceAnchor(currentSweepRangeActually);
                
                if (enableDecreaseArcSweep)
                {
                    currentMultiplierDecreaseArcSweep = CalculateDecreaseArcSweep(currentSweepRangeActually);   
                }
            }
            else
            {
                currentSlamRangeActually = distance < weaponRange ? distance : weaponRange;
                currentSlamRangeActually = math.clamp(currentSlamRangeActually, slamRange.z, slamRange.w);
                
                currentSlamWeaponScale = CalculateWeaponScale(currentSlamRangeActually);
                currentMultiplierSlamDistanceAnchor = CalculateMultiplierSweepDistanceAnchor(currentSlamRangeActually);
                currentYPivotTranslationSlam = CalculateYPivotTranslationSlam(currentSlamRangeActually);
            }
        }

        /// <summary>
        /// Resizes the attack entity's native collider from the default box captured in Setup.
        /// </summary>
        private void ChangeNativeColliderSize(float scale)
        {
            if (meleeWeapon)
            {
                boxColliderDynamic.UpdateNativeColliderEntities(entityManager, meleeWeapon.AttackEntity, scale, 0);   
            }
        }
        
        public override void PlayCustomAttackSound(ISoundPlayer soundPlayer)
        {
            if (soundPlayer != null)
            {
                if (isSweep)
                {
                    if (sweepBundle)
                    {
                        soundPlayer.PlayThrottledSFXSound(sweepBundle);
                    }
                }
                else
                {
                    if (slamBundle)
                    {
                        soundPlayer.PlayThrottledSFXSound(slamBundle);   
                    }
                }
            }
        }
        
        /// <summary>
        /// Sweeps set the force origin at the hand's current position, and slams at the hero. The
        /// value is written into the attack entity's component only when the entity has one.
        /// </summary>
        private void SetForceOrigin()
        {
            if (!meleeWeapon)
            {
                return;
            }
                
            var heroPos = _heroPositionProvider.TargetPosition3;
            var originLoc = isSweep ? meleeWeapon.AttackTransform.position.ToPinnedY() : heroPos.ToPinnedY();

            if (entityManager.HasComponent<AttackComponent>(meleeWeapon.AttackEntity))
            {
                var attackComponent = entityManager.GetComponentData<AttackComponent>(meleeWeapon.AttackEntity);
                attackComponent.forceOrigin = originLoc;
                entityManager.SetComponentData(meleeWeapon.AttackEntity, attackComponent);
            }
        }

        /// <summary>
        /// weaponUpdateCurve runs first, so if that action drives UpdateWeaponTransOnCurve,
        /// AttackTrigger sees this step's posTriggerExplosion and trailInfoSlam. The trail
        /// animation runs last.
        /// </summary>
        public override void CustomOrderUpdateWeaponOnCurve(Action attackTrigger, Action trailAnimation, Action weaponUpdateCurve)
        {
            weaponUpdateCurve?.Invoke();
            
            attackTrigger?.Invoke();
            trailAnimation?.Invoke();
        }
    }
}
