/*
 * Melee weapon behavior that, on each attack, rolls the weapon's proc chance and, on a proc, turns
 * the slash into a whirlwind spinning around the hero's target position. OnBeginAttack makes the
 * roll and hands either the whirlwind curves or the weapon's cached slash settings to the weapon.
 * HandlePositionAttack picks a random spin height that the curve sampling and the casting entity
 * both read. Setup converts a casting prefab into a disabled ECS entity used as a template. When
 * attack speed per spin is fast enough, CustomAttackTrans spawns a multihit copy of it after a
 * delay, keeps it on the hero while the spin tween runs and destroys it when the tween completes.
 * Shutdown and OnDestroy release the instances and the blob store.
 */
using System.Collections;
using DG.Tweening;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using NORDEVEX.FSM;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using VContainer;

namespace NORDEVEX
{
    public class WhirlwindAttackBehavior : MeleeWeaponBehavior
    {   
        [SerializeField] private AudioBundle audioBundle;
        [SerializeField] private VectorStream3 slashCurve;
        [SerializeField] private VectorStream3 slashLookAtCurve;
        [SerializeField] private TimingProfile slashTimingProfile;

        [Header("Prototype Slash Curve")]
        [SerializeField] protected CurveConfiguration curveConfiguration;
        [SerializeField] protected SlashMirrorMode mirrorMode;
        
        [SerializeField] private ShakeType shakeType = ShakeType.SMALL;
        [SerializeField] private float explosionForwardDistance = 0.5f;
        [SerializeField] private float multihitCooldown = 0.1f;
        /// <summary>
        /// Lower bound of the random spin height; HandlePositionAttack picks a height in
        /// [pinYPosition, pinYPosition + 0.45].
        /// </summary>
        [SerializeField] private float pinYPosition;
        
        [SerializeField] protected float rotationWeaponAxisZ = 90f;
        [SerializeField] private float scaleDistanceAround = 0.1f;
        [Header("Whirl Attack")]
        [SerializeField] private float scaleArea;
        [SerializeField] private float defaultWeaponScale;
        [SerializeField] private float defaultTrailScale;
        [SerializeField] private float castingScaleAdjustment = 1.15f;
       
        [SerializeField] private bool useCustomImpactType;
        [SerializeField] private ImpactType customImpactType;
        
        [SerializeField] private float delaySpawnCastingEntity = 0.12f;
        [SerializeField] private float castingLifeTimeOffset = 0.12f;
        /// <summary>
        /// The casting entity is used only when the weapon attack speed divided by whirlCount falls
        /// below this value.
        /// </summary>
        [SerializeField] private float minTimeToUseCustomCasting = 0.2f;
        [SerializeField] private GameObject castingPrefab;
        
        private Transform _attackTrans;
        private Entity castingEntity;
        private Entity entityInstance;
        private EntityManager em;
        
        /// <summary>
        /// Created in Awake, used by the prefab conversion in Setup and disposed in OnDestroy.
        /// </summary>
        private BlobAssetStore blobAsset;
        
        private CachedSlashAttack cachedSlashAttackParam;
        
        private bool procChance;
        
        private float rangeAttack;
        private float posyWhirlAttack;
        
        /// <summary>
        /// Number of spins per proc attack, taken from the SwitchCount stat, or 1 when the weapon
        /// has none.
        /// </summary>
        private float whirlCount;
        
        private bool canCasting;
        
        [Inject] protected ISoundPlayer _soundPlayer;
        [Inject] protected IHeroPositionProvider _heroPositionProvider;
        [Inject] private IEntityPropProvider _entityPropProvider;
        
        private StandardMeleeWeapon _meleeWeapon;

        private GameObject objInstance;
        
        protected override void Awake()
        {
            base.Awake();
            blobAsset = new BlobAssetStore();
        }

        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            // Expects a StandardMeleeWeapon: the cached slash parameters are read from
            // _meleeWeapon a few steps below, and any other type only logs a warning.
            base.Setup(weaponPlayer);
            if (weaponPlayer is StandardMeleeWeapon)
            {
                _meleeWeapon = weaponPlayer as StandardMeleeWeapon;
            }
            else
            {
                Debug.LogWarning("Invalid player");
            }
           
                        
            var settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, blobAsset);
            em = World.DefaultGameObjectInjectionWorld.EntityManager;
            // These cached settings restore the weapon's normal slash whenever the proc roll
            // fails.
            cachedSlashAttackParam = _meleeWeapon.CachedSlashAttackParam();
            
            float whirlCountInfo;
            if (InventoryItemData.GetKeyedTieredValue(
                weapon.WeaponData.secondaryStats,
                weapon.InstancedItem.Rarity,
                ItemStatID.SwitchCount,
                out whirlCountInfo))
            {
                whirlCount = whirlCountInfo;
            }
            else
            {
                whirlCount = 1f;
            }
            // Effective spin radius, for example an area of 2 with scaleArea 1.5 gives 3.
            rangeAttack = weapon.WeaponStatProvider.GetWeaponAreaOfEffect(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem) * scaleArea;

            // The prefab instance is reused across repeated Setup calls; only its scale is
            // updated.
            if (objInstance == null)
            { 
                objInstance = Instantiate(castingPrefab);
            }
            // For example, rangeAttack 3, defaultTrailScale 2 and the 1.15 adjustment give a
            // uniform scale of 1.725.
            objInstance.transform.localScale = Vector3.one * (rangeAttack / defaultTrailScale * castingScaleAdjustment);
            
            // Disabled so the converted template stays inert; each spawn instantiates it and
            // enables only the copy.
            castingEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(objInstance,settings);
                    
            em.SetEnabled(castingEntity, false);
        }
        
        public override void Shutdown()
        {
            // Destroys the live casting copy, if any, and the prefab instance, so a later Setup
            // converts afresh.
            base.Shutdown();

            if (entityInstance != Entity.Null)
            {
                if (em.Exists(entityInstance))
                {
                    em.DestroyEntity(entityInstance);
                }

                entityInstance = Entity.Null;
            }

            if (objInstance != null)
            {
                Destroy(objInstance);   
                objInstance = null;
            }
        }
        
        public override void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
            if (audioBundle != null)
            {
                // Plays the throttled sound on every trigger, whatever trigger or data is passed.
                _soundPlayer.PlayThrottledSFXSound(audioBundle);
            }
        }
        
        public override Vector3 HandlePositionAttack(Vector3 position)
        {
            var targetAttack = _heroPositionProvider.TargetPosition3;
            // The height is rolled on every call, proc or not, and stored for the curve sampling
            // and the casting entity.
            var posY = UnityEngine.Random.Range(pinYPosition, pinYPosition + 0.45f);
            targetAttack.y = posY;
            posyWhirlAttack = posY;

            if (!procChance)
            {
                return position;
            }
            
            return targetAttack;
        }
        
        public override bool UseProcBehavior()
        {
            return procChance;
        }
        public override bool UseAttackCompFromBehavior()
        {
            // Recomputed on every call. For example, an attack speed of 0.5 over 3 spins gives
            // 0.167, below the default 0.2, so casting is enabled as long as a prefab is set.
            canCasting = false;
            if (weapon.WeaponStatProvider.GetWeaponAttackSpeed(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem)/whirlCount < minTimeToUseCustomCasting
                && castingPrefab != null )
            {
                canCasting = true;
            }
            
            return canCasting;
        }
        
        public override float CustomTimingDurationByAttackCount(float timingDuration)
        {
            // Ratio of the area at the current rarity to the area at rarity 0; a bigger area
            // stretches the spin time by its square.
            var areaBaseOnWeaponSize = weapon.WeaponStatProvider.GetWeaponAreaOfEffect(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem) / weapon.WeaponStatProvider.GetWeaponAreaOfEffect(weapon.WeaponData, 0, weapon.InstancedItem);
            if (!procChance)
            {
                return timingDuration;
            }
            // Anticipate plus attack times whirlCount times ratio squared plus disappear, for
            // example 0.2 + 0.2 * 3 * 1.5² + 0.2 = 1.75 seconds, which matches the curve-mode
            // tween duration in CustomAttackTrans.
            return  (slashTimingProfile.anticipateSpeed + slashTimingProfile.attackSpeed * whirlCount* math.pow(areaBaseOnWeaponSize,2) + slashTimingProfile.disappearSpeed);
        }
        
        public override void OnBeginAttack()
        {
            var procLookupTable = weapon.WeaponStatProvider.GetWeaponProcChance(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem);
            procChance = false;
            // Random.Range over floats includes both ends, so a chance of 1 or more always procs
            // and a chance of 0 procs only on an exact 0 roll.
            var proc = UnityEngine.Random.Range(0f, 1f);
            if (proc <= procLookupTable)
            {
                procChance = true;
            }
            
            // A proc swaps in the whirlwind curve set and trail pattern; otherwise the weapon gets
            // back its cached normal slash.
            var curveConfig = procChance ? curveConfiguration : cachedSlashAttackParam.curveConfigurationCached;
            var slashCurveParam = procChance ? slashCurve : cachedSlashAttackParam.slashCurveCached;
            var slashLookAtCurveParam = procChance ? slashLookAtCurve : cachedSlashAttackParam.slashLookAtCurveCached;
            var timingProfileParam = procChance ? slashTimingProfile : cachedSlashAttackParam.timingProfileCached;
            var mirrorModeParam = procChance ? mirrorMode : cachedSlashAttackParam.slashMirrorCached;
            var trailPatternParam = procChance ? TrailPattern.Whirlwind : cachedSlashAttackParam.trailPatternCached;
            _meleeWeapon.SetSlashCurve(curveConfig, slashCurveParam, slashLookAtCurveParam, timingProfileParam, mirrorModeParam, trailPatternParam);
        }
        
        public override void CustomAttackTrans(ref Sequence sequence, Transform attackTrans, Quaternion slashRot,System.Action<float> UpdateAnimationCurve, WeaponTrailInfo trailInfo)
        {
            _attackTrans = attackTrans;
            // Trail and weapon scale grow with rangeAttack relative to their default sizes.
            trailInfo.scale = rangeAttack / defaultTrailScale;
            _attackTrans.localScale = Vector3.one * (rangeAttack / defaultWeaponScale);
            
            var areaBaseOnWeaponSize = weapon.WeaponStatProvider.GetWeaponAreaOfEffect(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem) / weapon.WeaponStatProvider.GetWeaponAreaOfEffect(weapon.WeaponData, 0, weapon.InstancedItem);
            
            if (canCasting)
            {
                StartCoroutine(SpawnCastingEntity()); 
            }

            // Number of whole spins already counted; captured by the curve-mode callback and
            // starting at 0 for each attack.
            var loop = 0f;
            if (slashTimingProfile.attackMode == TimingProfile.TimingMode.Tween)
            {
                // Tween mode runs a single pass of the curve from 0 to 1 over attackSpeed,
                // whatever whirlCount is, then removes the casting copy.
                sequence.Append(
                    DOTween.To(() => 0f, x1 =>
                            {
                                UpdateWeaponTransOnCurve(x1, slashRot, ref trailInfo);
                            }, 1f, slashTimingProfile.attackSpeed)
                        .SetEase(slashTimingProfile.attackEase).OnComplete(() =>
                        {
                            if (entityInstance != Entity.Null && em.Exists(entityInstance))
                            {
                                em.DestroyEntity(entityInstance);
                            }
                            entityInstance = Entity.Null;
                        }));
            }
            else
            {
                // Curve mode tweens t from 0 to whirlCount over attackSpeed * whirlCount * ratio
                // squared, so each unit of t is one spin.
                sequence.Append(DOTween.To(()=> 0f, t =>
                    {
                        var targetAttack = _heroPositionProvider.TargetPosition3;
                        targetAttack.y = posyWhirlAttack;
                        
                        float curveT()
                        {
                            // Turns total progress into progress within the current spin: with t
                            // 1.4 and loop 1 it returns 0.4. When the remainder reaches 1, loop
                            // advances by one, so that frame returns a value of 1 or more.
                            t -= loop;
                            if (t >=  1)
                            {
                                loop += 1;
                            }
                            
                            return t;
                        }
                        float cn(float t, float max)
                        {
                            return t / max;
                        }

                        // Overall progress from 0 to 1 across all spins, for example t 1.5 of 3
                        // spins gives 0.5.
                        var progress = cn(t, whirlCount);                        
                        UpdateAnimationCurve.Invoke(progress);
                        
                        // The attack curve remaps the fraction within the spin before the slash
                        // curve is sampled.
                        UpdateWeaponTransOnCurve(slashTimingProfile.attackCurve.Evaluate(curveT()), slashRot, ref trailInfo);
                         
                        trailInfo.position = targetAttack;
                         
                        if (entityInstance != Entity.Null)
                        {
                            if (em.Exists(entityInstance))
                            {
                                // Keeps the live casting copy on the hero: forceOrigin uses the
                                // raw target, while the translation uses the rolled spin height.
                                var att = em.GetComponentData<AttackComponent>(entityInstance);
                                att.forceOrigin = _heroPositionProvider.TargetPosition3;
                                em.SetComponentData(entityInstance, att);
                                em.SetComponentData<Translation>(entityInstance, new Translation { Value = targetAttack });
                                em.SetComponentData<Rotation>(entityInstance, new Rotation { Value = _attackTrans.rotation });
                            }
                        }
                                     
                    }, whirlCount, slashTimingProfile.attackSpeed * whirlCount * areaBaseOnWeaponSize * areaBaseOnWeaponSize)
                    .SetEase(slashTimingProfile.attackEase).OnComplete(() =>
                    {
                        if (entityInstance != Entity.Null)
                        {
                            if (em.Exists(entityInstance))
                            {
                                em.DestroyEntity(entityInstance);
                                entityInstance = Entity.Null;
                            }
                        } 
                    }));
            }
        }
        
        IEnumerator SpawnCastingEntity()
        {
            // The delay can still be running when the spin tween finishes.
            yield return new  WaitForSeconds(delaySpawnCastingEntity);
            
            entityInstance = em.Instantiate(castingEntity);
            var targetAttack = _heroPositionProvider.TargetPosition3;
            targetAttack.y = posyWhirlAttack;
            em.SetComponentData<Translation>(entityInstance, new Translation { Value = targetAttack });
            em.SetComponentData<Rotation>(entityInstance, new Rotation { Value = Quaternion.identity });
            em.SetEnabled(entityInstance, true);
            // The initializer fills in zero placeholders; the stat-based values are assigned right
            // after.
            var att = new AttackComponent
            {
                weapon = weapon.InstancedItem.ItemData.ItemID,
                itemInstanceID = weapon.InstancedItem.InstanceID,
                damage = 0,
                force = 0,
                forceOrigin = float3.zero,
                impactType = useCustomImpactType? customImpactType : ImpactType.SMALL,
                shakeType = shakeType,
                alwayPassthrough = true,
                passthroughCount = 0,
                critChance = 0,
                critModifier = 0,
                multihit = false,
                stampReset = true,
                isHit = false,
                manually = true,
                lifesteal = weapon.WeaponStatProvider.GetWeaponLifeStealChance(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem)
            };
                
            att.damage = weapon.WeaponStatProvider.GetWeaponDamage(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem);
            att.force = weapon.WeaponStatProvider.GetWeaponKnockback(weapon.WeaponData, weapon.InstancedItem.Rarity);
            att.forceOrigin = targetAttack;
            att.critChance = weapon.WeaponStatProvider.GetWeaponCritChance(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem);
            att.critModifier =
                weapon.WeaponStatProvider.GetWeaponCritModifier(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem);
            // Multihit with multihitCooldown lets the same target be hit repeatedly during the
            // spin.
            att.multihit = true;

            att.duration = multihitCooldown;
            // The base class gets to adjust the component before it is written to the entity.
            PostprocessBehaviorAttackComponent(ref att);
            em.SetComponentData(entityInstance, att);
            em.SetComponentData(entityInstance, new LifeTimeComponent{keepAlive = true});
        }

        
        /// <summary>
        /// The curve frame is centered on the hero target at the spin height plus the pivot offset
        /// and rotated by slashRot; the whirlwind curves are always sampled here, even for a
        /// cached-slash attack.
        /// </summary>
        public override void UpdateWeaponTransOnCurve(float x, Quaternion slashRot, ref WeaponTrailInfo trailInfo)
        {
            var curvePoint = slashCurve.Sample(x);
            
            var targetAttack = _heroPositionProvider.TargetPosition3;
            targetAttack.y = posyWhirlAttack;

            var curveTransform = Matrix4x4.TRS(targetAttack + (float3)curveConfiguration.pivotTranslation, slashRot, Vector3.one);
            var worldPos = curveTransform.MultiplyPoint3x4(curvePoint);
            
            var curveLookAt = slashLookAtCurve.Sample(x);
            var worldLookAt = curveTransform.MultiplyPoint3x4(curveLookAt);
            var t = 0.05f;
            // The up vector comes from a look-at point 0.05 further along the curve, for example
            // 0.55 for x 0.5; from x 0.95 onward it is clamped to 1.
            var slashLookAtCurveOffset = x >= .95f ? 1f : x + t;
            
            var curveLookAtOffset = slashLookAtCurve.Sample(slashLookAtCurveOffset);
            var worldLookAtOffset = curveTransform.MultiplyPoint3x4(curveLookAtOffset);
            var normalUp = worldLookAt - worldLookAtOffset;
            
            // Forward points from the look-at point toward the weapon point, then the weapon is
            // rolled around its local Z axis.
            var rot = Quaternion.LookRotation(worldPos - worldLookAt, normalUp) * Quaternion.Euler(0, 0, rotationWeaponAxisZ);

            if (_attackTrans != null)
            {
                // Pushes the weapon out along its forward axis by the handle distance plus a share
                // that grows with the range scale.
                _attackTrans.position = worldPos + _meleeWeapon.FollowTranslation + rot * Vector3.forward * (curveConfiguration.handleAdjustmentDistance + (scaleDistanceAround * (rangeAttack / defaultWeaponScale)));
                _attackTrans.rotation = rot;
                trailInfo.rotation = rot;
            }
        }
        
        float CalculatorCastingLifeTime()
        {
            var propTimeAttackSpeed = (slashTimingProfile.anticipateSpeed + slashTimingProfile.attackSpeed * whirlCount + slashTimingProfile.disappearSpeed)/weapon.WeaponStatProvider.GetWeaponAttackSpeed(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem);
            return slashTimingProfile.attackSpeed * whirlCount / propTimeAttackSpeed - castingLifeTimeOffset;
        }
        
        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            // Only proc attacks turn the weapon's own attack component into a multihit with the
            // same cooldown as the casting entity.
            if (UseProcBehavior())
            {
                attackComponent.multihit = true;
                attackComponent.duration = multihitCooldown;
            }
        }
        
        void OnDestroy()
        {
            // Releases the blob store created in Awake.
            blobAsset.Dispose();
        }
    }
}
