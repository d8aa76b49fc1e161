/*
 * Runs a ranged weapon item: each activation picks a target, then runs a shot, burst or thrown
 * attack that shows a weapon visual, animates it with DOTween sequences and spawns ECS projectile
 * entities. Every projectile gets a freshly built AttackComponent (damage, crit, pierce, proc
 * flags) and ProjectileComponent (motion, curve, bounces, homing). An optional
 * RangedWeaponBehavior can take over most steps, and each hook is called only after
 * IsBehaviorDefined reports it. Start must run first, because it sets up the entity manager, the
 * converted attack entity and the weapon visual. Hits come back through HandleProc, which can
 * spawn delayed bonus projectiles and retarget homing ones. In unholster mode the first activation
 * mounts the weapon and fires when the mount blend ends.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using JetBrains.Annotations;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;


namespace NORDEVEX
{
    /// <summary>
    /// The weapon visual (weaponTransform), the persistent anchor (_anchorHandle), the running
    /// attack sequence and entityDiscardProcOnHit are shared by the attack, proc and shutdown
    /// paths, so changes to one path must keep the others' expectations of these fields.
    /// </summary>
    public class StandardRangedWeapon : ItemPlayerBase
    {
        /// <summary>
        /// Returned by IsUnHolsterRequired. When true, the first activation only mounts the weapon,
        /// the weapon stays mounted and visible between attacks, and OnUpdate keeps a live aim
        /// target while unholstered.
        /// </summary>
        [SerializeField] private bool requireUnHolster = false;
        /// <summary>
        /// Selects which of AttackShot, AttackThrown or AttackShotBurst ActivateInner calls, and
        /// which prefab CreateWeaponInstance converts into attackEntity. Any other value makes
        /// ActivateInner return false even when a target was found.
        /// </summary>
        [SerializeField] protected RangedAttackPattern attackPattern;
        /// <summary>
        /// Probability from 0 to 1, used by SetTargetOnBeginAttack only when aimingMode is
        /// PreferNearest. A behavior defining CustomFocusNearestPlayerChance replaces it.
        /// </summary>
        [SerializeField] private float preferNearestChance = 0.5f;
        /// <summary>
        /// Height that every shot target is pinned to before the direction is computed.
        /// AttackShotBurst also adds it to Origin to get the height of its start point.
        /// </summary>
        [SerializeField] protected float attackYPosition = 1.5f;
        /// <summary>
        /// Always instantiated as the visible weapon. For the Thrown pattern it is also converted
        /// into the projectile entity.
        /// </summary>
        [SerializeField] protected GameObject protoPrefab;
        /// <summary>
        /// Converted into attackEntity for the Shot and BurstShot patterns. Each projectile is an
        /// instance of that entity.
        /// </summary>
        [SerializeField] protected GameObject protoProjectilePrefab;
        /// <summary>
        /// Copied unchanged into every ProjectileComponent built by CreateProjectileComponent,
        /// together with speedIncreaseOverTime below.
        /// </summary>
        [SerializeField] protected float protoSpeed = 1f;
        [SerializeField] protected float speedIncreaseOverTime = 0f;
        /// <summary>
        /// With Chance mode, GetShotsPerAttack adds the power-up bonus projectiles only when a roll
        /// against shotsPerAttackBonusChance passes. Any other mode adds them every time.
        /// </summary>
        [SerializeField] protected ShotsPerAttackBonusMode shotsPerAttackBonusMode;
        [SerializeField] protected float shotsPerAttackBonusChance;
        /// <summary>
        /// Base projectile count per attack. An intrinsic ExtraProjectiles stat on the item
        /// replaces this value.
        /// </summary>
        [SerializeField] protected int shotsPerAttack = 1;
        /// <summary>
        /// Optional hook object. If it is unassigned in the inspector, Start takes one from the
        /// same GameObject.
        /// </summary>
        [SerializeField] protected RangedWeaponBehavior rangedBehavior;
        /// <summary>
        /// When true, projectiles after index 0 ask the target finder for a cached target near the
        /// shared aim point, so a multi-shot can spread over several enemies.
        /// </summary>
        [SerializeField] protected bool projectileSeekIndividualTargets;
        /// <summary>
        /// NearestLastTarget turns the finder's focus policy on once in Start.
        /// SetTargetOnBeginAttack turns it off again before each attack whenever aimingMode is
        /// PreferNearest.
        /// </summary>
        [SerializeField] private FocusMode focusMode;
        /// <summary>
        /// SpawnMuzzle places this effect distanceMuzzle units along the shot direction from the
        /// spawn point. MuzzleID.None spawns nothing.
        /// </summary>
        [SerializeField] protected MuzzleID projectileMuzzleID;
        [SerializeField] protected float distanceMuzzle; 
        /// <summary>
        /// Scatter spreads the projectiles of one attack over an arc. Burst adds aim and spawn
        /// jitter to each projectile and sets the interval between burst shots.
        /// </summary>
        [SerializeField] protected bool enableScatterShot;
        [SerializeField] protected ScatterShotConfiguration scatterShotConfiguration;
        [SerializeField] protected bool enableBurstShot;
        [SerializeField] protected BurstShotConfiguration burstShotConfiguration;
        /// <summary>
        /// Read only by AttackThrown, for spawn offset, rotation, scale, orbit type and spin.
        /// </summary>
        [SerializeField] protected WeaponThrownConfiguration throwConfiguration;
        /// <summary>
        /// Settings of the chance-based bonus volley: delay before it spawns, Euler-degree jitter
        /// applied to each aim vector, and spawn position jitter.
        /// </summary>
        [SerializeField] protected float intervalProjectilesChanceBonus = 0.05f;
        [SerializeField] protected Vector3 projectilesChanceBonusJitter = new Vector3(2, 5, 2);
        [SerializeField] protected Vector3 projectilesChanceBonusSpawnPosJitter = new Vector3(0, 0, 0);
        /// <summary>
        /// The bounce and homing flags gate ConfigureBounces and ConfigureHoming for every
        /// projectile. Either one also sets multihit on the attack component.
        /// </summary>
        [SerializeField] protected bool enableBounces = false;
        [SerializeField] protected BounceConfiguration bounceConfiguration;
        [SerializeField] protected bool enableHoming = false;
        [SerializeField] protected HomingConfiguration homingConfiguration;
        /// <summary>
        /// Gates both the on-hit bonus projectile spawn in HandleProc and the proc flag setup in
        /// LastConfigAttackComponent.
        /// </summary>
        [SerializeField] protected bool enableProjectileOnProcHitChance = true;
        /// <summary>
        /// Item tag value that HasProjectilesTag looks for. A match forces the proc event handler
        /// on normal projectiles.
        /// </summary>
        [SerializeField] protected int projectileTagValue = 16;
        /// <summary>
        /// Settings of the on-hit bonus projectiles: delay before each one spawns, Euler-degree aim
        /// jitter and spawn position jitter.
        /// </summary>
        [SerializeField] protected float intervalExtraProjectilesBonusOnHit = 0.1f;
        [SerializeField] protected Vector3 extraProjectilesOnHitBonusJitter = new Vector3(4, 5, 4);
        [SerializeField] protected Vector3 extraProjectilesOnHitBonusSpawnPosJitter = new Vector3(0.1f, 0, 0.1f);
        
        
        /// <summary>
        /// When true, attacks take a persistent anchor if none is held and reset the kickback
        /// timer. UpdateFollow rotates the weapon only when this is set.
        /// </summary>
        [SerializeField] protected bool attachToPlayer;
        [SerializeField] private bool attachLocalPos = false;
        /// <summary>
        /// Turn rate for AimAt. It is multiplied by Time.deltaTime to get the slerp factor for each
        /// frame.
        /// </summary>
        [SerializeField] private float aimSpeed = 30f;
        /// <summary>
        /// When true, UpdateFollow turns the weapon to face _targetAttackPosition on the XZ plane.
        /// </summary>
        [SerializeField] private bool attachRotate;
        
        private Vector3 attachRotation = Vector3.zero;
        /// <summary>
        /// Weapon visual created in CreateWeaponInstance and destroyed and nulled in Shutdown. The
        /// attack, aim and cooldown methods use it directly, so they must run between those two
        /// points.
        /// </summary>
        protected Transform weaponTransform;
        /// <summary>
        /// Persistent anchor held while the weapon is attached. Unholster or WeaponAttackShot sets
        /// it. The attack end callbacks and ReleaseHandles clear it, and every release also nulls
        /// it so it is never released twice.
        /// </summary>
        protected AnchorHandle? _anchorHandle;
        /// <summary>
        /// Each attack start sets the timer to the shot's weaponAppearSpeed and the direction to
        /// the reverse of the shot direction. The direction is set only when kickBackAmount is
        /// positive.
        /// </summary>
        protected float _kickbackTimer;
        protected Vector3 _kickbackDirection = Vector3.zero;
        
        /// <summary>
        /// Throttles the live-aim search in OnUpdate. It is set to 0.2 s after a target is found
        /// and counts down while a target is held.
        /// </summary>
        private float _aimUpdateTimer = 0f;
        
        
        /// <summary>
        /// A positive value makes each attack record a kickback direction. At zero or below, the
        /// direction keeps its old value.
        /// </summary>
        [SerializeField] protected float kickBackAmount;
        [SerializeField] private AnimationCurve kickbackCurveAlongDirection;
        [SerializeField] private AnimationCurve kickbackCurveAlongYAxis;
        /// <summary>
        /// Holds the shot, projectile, curve, scale, spin and timing settings that the shot and
        /// burst paths read.
        /// </summary>
        [SerializeField] protected WeaponShot weaponShotType;

        /// <summary>
        /// Both clean settings apply only when enableProjectileCleanMode is on. The mode goes into
        /// the ProjectileComponent, and dislocating goes into the AttackComponent.
        /// </summary>
        [SerializeField] private bool enableProjectileCleanMode;
        [SerializeField] private ProjectileCleanMode projectileCleanMode;
        [SerializeField] private bool enableCleanByDislocating;
        /// <summary>
        /// Added to the weapon range to get each projectile's cleanDistance.
        /// </summary>
        [SerializeField] private float bonusCleanDistance;

        public AimingMode AimingMode => aimingMode;
        public float PreferNearestChance => preferNearestChance;
        public WeaponShot WeaponShotType => weaponShotType;
        /// <summary>
        /// Burst counts as a shot type. Thrown is reported by the separate property below.
        /// </summary>
        public bool IsWeaponShotType => attackPattern == RangedAttackPattern.Shot ||
                                        attackPattern == RangedAttackPattern.BurstShot;
        public bool IsWeaponThrowType => attackPattern == RangedAttackPattern.Thrown;

        /// <summary>
        /// Reads 1 while no attack sequence is running. During a shot it is the time scale
        /// WeaponAttackShot chose to fit the sequence into the cooldown.
        /// </summary>
        public float SequenceTimeScale => sequence?.timeScale ?? 1f;
        
        /// <summary>
        /// Both are filled by VContainer injection. The prop provider converts prefabs to entities,
        /// and the impact spawner plays muzzle effects.
        /// </summary>
        [Inject] private IEntityPropProvider _entityPropProvider;
        [Inject] private IImpactSpawner _impactSpawner;
        public IImpactSpawner ImpactSpawner => _impactSpawner;
        
        /// <summary>
        /// The entity manager and task master come from the default injection world in Start.
        /// Projectiles are instantiated from attackEntity.
        /// </summary>
        protected TaskMasterSystem taskMasterSystem;
        protected EntityManager entityManager;
        protected Entity attackEntity;
        /// <summary>
        /// The attack or unholster sequence currently running, or null once an attack's end
        /// callback has run. Shutdown kills it when an action is in progress.
        /// </summary>
        protected Sequence sequence;
        /// <summary>
        /// Created in Start and disposed in OnDestroy.
        /// </summary>
        private BlobAssetStore blobAssetStore;

        /// <summary>
        /// Cached in Start when the weapon visual has a controller. Only RotationModifier reads it.
        /// </summary>
        private RangedWeaponControllerBase _rangedWeaponController;

        /// <summary>
        /// True unless a behavior defines UpdateLiveAimTarget and returns false. With no behavior,
        /// live aim is updated.
        /// </summary>
        public override bool UpdateAimLiveTarget
        {
            get
            {
                return rangedBehavior == null || !rangedBehavior.IsBehaviorDefined(AttackBehaviorID.UpdateLiveAimTarget) ||
                       rangedBehavior.UpdateLiveAimTarget();
            }
        }

        /// <summary>
        /// True unless a behavior defines NotRotateOnAction and its FreeUpdateAnchorOnAction
        /// returns false.
        /// </summary>
        public override bool FreeUpdateAnchorOnAction
        {
            get
            {
                return rangedBehavior == null || !rangedBehavior.IsBehaviorDefined(AttackBehaviorID.NotRotateOnAction) ||
                       rangedBehavior.FreeUpdateAnchorOnAction();
            }
        }

        /// <summary>
        /// Null means no override. Otherwise the behavior's value for the given distance to the
        /// anchor is passed through.
        /// </summary>
        public override float? CustomSpeedSimulation(float magnitudeToAnchor)
        {
            if (rangedBehavior == null || !rangedBehavior.IsBehaviorDefined(AttackBehaviorID.CustomAnchoringSpeedSimulation))
            {
                return null;
            }

            return rangedBehavior.CustomAnchoringSpeedSimulation(magnitudeToAnchor);
        }

        public IAnchorProvider AnchorProvider => _anchorProvider;

        /// <summary>
        /// Searches the weapon visual and its children, including inactive ones, on every read.
        /// Reads null before CreateWeaponInstance and after Shutdown.
        /// </summary>
        public RangedWeaponControllerBase RangedWeaponController
        {
            get
            {
                if (weaponTransform != null)
                {
                    return weaponTransform.GetComponentInChildren<RangedWeaponControllerBase>(true);
                }
                
                return null;
            }
        }

        /// <summary>
        /// Order matters: base.Start runs first, then the world objects are fetched, then the
        /// weapon visual is built. Behavior and controller setup come last, because the controller
        /// lookup searches weaponTransform, which exists only after CreateWeaponInstance.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            
            if (focusMode == FocusMode.NearestLastTarget)
            {
                _targetFinder.SetFocusPolicy(true);
            }
            
            // The entity manager and task master are read from the default GameObject injection
            // world. Attacks and homing retargets need both.
            blobAssetStore = new BlobAssetStore();
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            taskMasterSystem = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<TaskMasterSystem>();
            
            CreateWeaponInstance();

            // An inspector assignment takes priority. Otherwise a RangedWeaponBehavior on the same
            // GameObject is used if present.
            if (rangedBehavior == null)
            {
                var behavior = GetComponent<RangedWeaponBehavior>(); 
                if (behavior)
                {
                    rangedBehavior = behavior;
                }
            }

            if (rangedBehavior != null)
            {
                rangedBehavior.Setup(this);
            }


            // The controller is set up with this weapon and cached for RotationModifier.
            var controller = RangedWeaponController;
            if (controller != null)
            {
                controller.Setup(this);
                _rangedWeaponController = controller;
            }
        }

        /// <summary>
        /// A controller with a rotation override supplies the modifier. Otherwise the base item
        /// value is used.
        /// </summary>
        public override float RotationModifier
        {
            get
            {
                if (_rangedWeaponController != null && _rangedWeaponController.HasRotationOverride)
                {
                    return _rangedWeaponController.RotationModifier;
                }

                return base.RotationModifier;
            }
        }

        /// <summary>
        /// Activation is allowed unless a behavior defines CanActivate and returns false.
        /// </summary>
        protected override bool CheckActiveAble() {
            return rangedBehavior == null || !rangedBehavior.IsBehaviorDefined(AttackBehaviorID.CanActivate) || rangedBehavior.CanActivate();
        }

        public override bool Activate()
        {
            // The nearest-player focus is rolled before any target search, so the search below and
            // the one in ActivateInner both use it.
            SetTargetOnBeginAttack();
            
            // While holstered, activation only unholsters, and it fails with no target in range.
            // The shot comes after the unholster sequence completes, through ActivateInner.
            if (IsUnHolsterRequired() && _isHolstered)
            {
                // Range and minimum range are computed the same way as in ActivateInner. A
                // behavior's CustomMinRangeWeapon raises the minimum from 0.
                var weaponRange = _statProvider.GetWeaponRange(_weaponData, _instancedItem.Rarity, _instancedItem);
                float customMin = 0;
                if (rangedBehavior != null && rangedBehavior.IsBehaviorDefined(AttackBehaviorID.CustomMinRangeWeapon))
                {
                    customMin = rangedBehavior.CustomMinRangeWeapon();
                }
                var cachedTarget = _targetFinder.FindInitialTarget(currentPrioritySpotPriority, customMin, weaponRange);
                
                if (!cachedTarget.HasValue)
                {
                    return false;
                }

                // The found target is passed on to Unholster, and the first shot uses it later
                // without a new search.
                Target target = new Target(cachedTarget.Value.position, cachedTarget.Value.entity);
                
                Unholster(true, target);
                return true;
            }

            // Unholster is not required or the weapon is already mounted, so the attack runs at
            // once with an automatic target search.
            return ActivateInner(true, Target.Null);
        }

        /// <summary>
        /// With autoFindTarget, the target is the live-aim target if one exists, otherwise the
        /// result of a fresh finder search. Without it, manualTarget is used as given, which is how
        /// the Unholster completion fires its first shot. Returns true only when an attack path was
        /// started.
        /// </summary>
        private bool ActivateInner(bool autoFindTarget, Target manualTarget)
        {
            Vector3? finalTarget = null;
            Entity finalEntity = Entity.Null;
            
            if (autoFindTarget)
            {
                // A live-aim target is used once and then cleared, so the next activation searches
                // again.
                if (_aimLiveTarget.HasValue)
                {
                    finalTarget = _aimLiveTarget.Value.position;
                    finalEntity = _aimLiveTarget.Value.entity;
                    ClearAim();
                }
                else
                {
                    var weaponRange = _statProvider.GetWeaponRange(_weaponData, _instancedItem.Rarity, _instancedItem);
                    float customMin = 0;
                    if (rangedBehavior != null && rangedBehavior.IsBehaviorDefined(AttackBehaviorID.CustomMinRangeWeapon))
                    {
                        customMin = rangedBehavior.CustomMinRangeWeapon();
                    }

                    var cachedTarget = _targetFinder.FindInitialTarget(currentPrioritySpotPriority, customMin, weaponRange);
                    if (cachedTarget.HasValue)
                    {
                        finalTarget = cachedTarget.Value.position;
                        finalEntity = cachedTarget.Value.entity;
                    }
                }
            }
            else
            {
                // A manual target is used even when its entity is Entity.Null. Only its position
                // is needed for the attack.
                finalTarget = manualTarget.position;
                finalEntity = manualTarget.entity;
            }

            // When no target is found, nothing is spawned and no proximity spot is added.
            if (finalTarget.HasValue)
            {
                var target = finalTarget.Value;
                var targetEntity = finalEntity;
            
                // Marks the target spot for one cooldown, so other finders can take it into
                // account.
                _proximityProvider.AddProximitySpot(target, 1, 0, GetCooldown());
            
                if (attackPattern == RangedAttackPattern.Shot)
                {
                    // Only the single-shot pattern locks the persistent anchor onto the target,
                    // and only when live aim is on and an anchor is held.
                    if (UpdateAimLiveTarget && _anchorHandle.HasValue)
                    {
                        _anchorProvider.SetAnchorLockOnTarget(_anchorHandle.Value, target); 
                    }

                    AttackShot(target, targetEntity);
                    return true;
                } 
                else if (attackPattern == RangedAttackPattern.Thrown)
                {
                    AttackThrown(target);
                    return true;
                } 
                else if (attackPattern == RangedAttackPattern.BurstShot)
                {
                    // The burst path reports success once the attack has started.
                    AttackShotBurst(target, targetEntity);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing unless aimingMode is PreferNearest. Example: with chance 0.3, about 3
        /// activations in 10 tell the finder to focus the nearest player.
        /// </summary>
        private void SetTargetOnBeginAttack()
        {
            if (aimingMode == AimingMode.PreferNearest)
            {
                var focusNearestPlayerChance = preferNearestChance;
                if (rangedBehavior != null && rangedBehavior.IsBehaviorDefined(AttackBehaviorID.CustomFocusNearestPlayerChance))
                {
                    focusNearestPlayerChance = rangedBehavior.CustomFocusNearestPlayerChance();
                }
                bool isFocusNearestPlayer = false;
                // Rolled again on every activation, so each attack picks nearest-player focus on
                // its own.
                if (UnityEngine.Random.Range(0f, 1.0f) < focusNearestPlayerChance)
                {
                    isFocusNearestPlayer = true;
                }
                        
                _targetFinder.SetFocusNearestPlayerChance(isFocusNearestPlayer);
                _targetFinder.SetFocusPolicy(false);
            }            
        }

        /// <summary>
        /// Releases the BlobAssetStore created in Start.
        /// </summary>
        private void OnDestroy() {
            blobAssetStore.Dispose();
        }

        /// <summary>
        /// Conversion goes through the injected prop provider, not through the blob store.
        /// </summary>
        private Entity ConvertPrefab(GameObject prefab)
        {
            return _entityPropProvider.ConvertManagedEntity(prefab);
        }

        /// <summary>
        /// Virtual, so subclasses can build a different visual or projectile entity.
        /// </summary>
        protected virtual void CreateWeaponInstance()
        {
            if (attackPattern == RangedAttackPattern.Shot || attackPattern == RangedAttackPattern.BurstShot)
            {
                attackEntity = ConvertPrefab(protoProjectilePrefab);
            }

            if (attackPattern == RangedAttackPattern.Thrown)
            {
                attackEntity = ConvertPrefab(protoPrefab);
            }

            // The weapon visual is always built from protoPrefab, even for shot patterns, and
            // starts hidden.
            weaponTransform = Instantiate(protoPrefab).transform;
            
            // Takes the first MeshRenderer found in the visual's hierarchy and applies
            // ConfigureMaterial to its material.
            if (enableWeaponEmission)
            {
                var meshRenderer = weaponTransform.GetComponentInChildren<MeshRenderer>();
                if (meshRenderer)
                {
                    // Reading .material makes a per-renderer copy, so it is queued for destruction
                    // with this component.
                    var material = meshRenderer.material;
                    ConfigureMaterial(material);
                    DestroyLater(material);
                }
            }
            
            // The visual starts hidden. Attacks and Unholster show it, and attack end callbacks
            // hide it again.
            SetWeaponActive(false);
        }

        protected void SetWeaponActive(bool active)
        {
            weaponTransform.gameObject.SetActive(active);
        }

        /// <summary>
        /// Override point for the single-shot attack. The default runs the full sequence in
        /// WeaponAttackShot.
        /// </summary>
        protected virtual void AttackShot(Vector3 target, Entity targetEntity) {
            WeaponAttackShot(target, targetEntity);
        }


        /// <summary>
        /// Increased once by every SpawnProjectile call, including bonus and on-hit spawns. Only
        /// ClearProjectileShootCounter resets it.
        /// </summary>
        private int _projectileShootCounter;

        public int ProjectileShootCounter => _projectileShootCounter;

        /// <summary>
        /// Uses the first GuaranteedBounce power-up only. Example: a value of 1.6 gives 2 bonus
        /// bounces. With no item or no power-up list, the result is 0.
        /// </summary>
        public int BonusBounces
        {
            get
            {
                if (_instancedItem != null && _instancedItem.PowerUps != null)
                {
                    var index = _instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.GuaranteedBounce);
                    if (index != -1)
                    {
                        // Only the first matching power-up counts, rounded to the nearest int.
                        return Mathf.RoundToInt(_instancedItem.PowerUps[index].value);
                    }
                }

                return 0;
            }
        }
        /// <summary>
        /// With useWeaponDataBounces, the value is the item's intrinsic GuaranteedBounce stat
        /// rounded, or 0 when the stat or item is missing. Otherwise it is the fixed
        /// intrinsicBounces from the configuration.
        /// </summary>
        public int IntrinsicBounces
        {
            get
            {
                if (bounceConfiguration.useWeaponDataBounces)
                {
                    if (_instancedItem != null)
                    {
                        if (_instancedItem.GetIntrinsicStat(ItemStatID.GuaranteedBounce, out var value))
                        {
                            return Mathf.RoundToInt(value);
                        }
                    }

                    return 0;
                }
                else
                {
                    return bounceConfiguration.intrinsicBounces;
                }
            }
        }

        /// <summary>
        /// Rounded intrinsic Pierce stat, or 0 when the item or stat is missing. Used only by the
        /// counting and on-crit pass-through modes.
        /// </summary>
        public int IntrinsicPierces
        {
            get
            {
                if (_instancedItem != null)
                {
                    if (_instancedItem.GetIntrinsicStat(ItemStatID.Pierce, out var value))
                    {
                        return Mathf.RoundToInt(value);
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Unlike the bounce and projectile power-ups, every Pierce power-up is summed here, not
        /// only the first.
        /// </summary>
        public int PowerUpPierces
        {
            get
            {
                if (_instancedItem != null)
                {
                
                    var pierce = 0f;
                    if (_instancedItem.PowerUps.Count > 0)
                    {
                        foreach (var powerUp in _instancedItem.PowerUps)
                        {
                            if(powerUp.itemStatID == ItemStatID.Pierce)
                            {
                                pierce += powerUp.value;
                            }
                        }
                        // Pierce power-ups are summed and floored. Example: 0.5 + 0.7 gives 1.
                        return Mathf.FloorToInt(pierce);
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Per-rarity MaxPossibleBounces value. When it is missing the result is 0, so the roll cap
        /// in GuaranteedIntrinsicPlusChance is 0 and no extra bounces can be rolled.
        /// </summary>
        private float MaximumGachaBounceMultiplier
        {
            get
            {
                if (InventoryItemData.GetKeyedTieredValue(WeaponData.secondaryStats, _instancedItem.Rarity,
                    ItemStatID.MaxPossibleBounces, out var value)) {
                    return value;
                }
                return 0f;
            }
        }
        
        /// <summary>
        /// Called for each projectile after CreateProjectileComponent. targetEntity can be
        /// Entity.Null when the target had only a position.
        /// </summary>
        private void ConfigureHoming(ref ProjectileComponent projectileComponent, Entity targetEntity) {
            projectileComponent.homing = true;
            projectileComponent.targetEntity = targetEntity;
            projectileComponent.speedHomingRotate = homingConfiguration.speedHomingRotate;
            projectileComponent.delayHoming = homingConfiguration.delayHoming;
        }


        
        /// <summary>
        /// Returns at once when bounces are off. SpawnProjectile also checks the flag before
        /// calling.
        /// </summary>
        private void ConfigureBounces(ref AttackComponent attackComp, ref ProjectileComponent projectileComponent) {
            if (!enableBounces) {
                return;
            }

            int bounceCount;
            switch (bounceConfiguration.bouncePolicy)
            {
                case BouncePolicy.Chance:
                    // The Chance policy caps rolls at the configured intrinsicBounces, not at the
                    // weapon-data value.
                    bounceCount = EstimateChangeBasedBounce(IntrinsicBounceChance() + PowerUpsBouncesChange(), bounceConfiguration.intrinsicBounces);
                    break;
                // Example: 1 intrinsic bounce, 0 bonus and a total chance of 0.3. About 70% of
                // projectiles get 1 bounce, and the rest get 1 plus the rarity's GuaranteedBounce
                // value.
                case BouncePolicy.ChanceToChainBounces:
                    bounceCount = IntrinsicBounces + BonusBounces + CalcBounceChain(IntrinsicBounceChance() + PowerUpsBouncesChange());
                    break;
                case BouncePolicy.GuaranteedIntrinsicPlusChance:
                    // The roll cap is the guaranteed bounces times the rarity's max-bounce
                    // multiplier. Example: 2 guaranteed × 1.5 gives a cap of 3, so 2 to 5 bounces
                    // in total.
                    bounceCount = IntrinsicBounces + BonusBounces + EstimateChangeBasedBounce(IntrinsicBounceChance() + PowerUpsBouncesChange(),
                        Mathf.RoundToInt((IntrinsicBounces + BonusBounces) * MaximumGachaBounceMultiplier));
                    break;
                // Policies not listed above get only the guaranteed bounces, with no roll.
                default:
                    bounceCount = IntrinsicBounces + BonusBounces;
                    break;
            }

            int maxBounce = bounceCount;
            // passthroughCount is replaced with 1 + bounces, which discards the pierce count from
            // CreateAttackComponent.
            attackComp.passthroughCount = 1 + maxBounce;
            projectileComponent.bounces = maxBounce;
            projectileComponent.bounceDamageReduction = BounceDamageLoss;

            // With no bounces left, a bounce impact would have nothing to do, so the projectile
            // despawns on the surface instead.
            if (maxBounce == 0)
            {
                if (attackComp.impactType == ImpactType.Bounce)
                {
                    attackComp.impactType = ImpactType.DespawnBySurface;
                }
            }
        }

        /// <summary>
        /// Per-rarity BounceChance value from the weapon data's secondary stats, or 0 when it is
        /// missing.
        /// </summary>
        private float IntrinsicBounceChance()
        {
            if (InventoryItemData.GetKeyedTieredValue(WeaponData.secondaryStats, _instancedItem.Rarity, ItemStatID.BounceChance,
                out var bounceChance)) {
                return bounceChance;
            } else {
                return 0f;
            }
        }

        /// <summary>
        /// First BounceChance power-up, added to the intrinsic chance. A sum above 1 makes every
        /// roll pass, so the roll then always reaches its cap.
        /// </summary>
        private float PowerUpsBouncesChange()
        {
            if (_instancedItem.PowerUps != null)
            {
                var index = _instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.BounceChance);
                if (index != -1)
                {
                    return _instancedItem.PowerUps[index].value;
                }
            }

            return 0f;
        }

        /// <summary>
        /// With useWeaponDataBounces and a per-rarity BounceDamageReductionLoss value, that
        /// percentage is used. Otherwise the configuration's damageReduction is used.
        /// </summary>
        private float BounceDamageLoss
        {
            get
            {
                if (bounceConfiguration.useWeaponDataBounces &&
                    InventoryItemData.GetKeyedTieredValue(WeaponData.secondaryStats, _instancedItem.Rarity, ItemStatID.BounceDamageReductionLoss,
                        out var bounceDamageReductionLoss)) {
                    // The weapon-data value is a percentage clamped to 0–100 and turned into a 0–1
                    // ratio. Example: 25 gives 0.25.
                    return Mathf.Clamp(bounceDamageReductionLoss, 0f, 100f) / 100f;
                }

                // The configuration value is used as it stands, with no clamp or percent
                // conversion.
                return bounceConfiguration.damageReduction;
            }
        }
        
        /// <summary>
        /// One roll. On success it adds the full guaranteed-bounce stat for the rarity. On failure,
        /// or if the stat is missing, it adds 0.
        /// </summary>
        private int CalcBounceChain(float totalBounceChange) {
            if (UnityEngine.Random.Range(0f, 1f) < totalBounceChange && InventoryItemData.GetKeyedTieredValue(WeaponData.secondaryStats, _instancedItem.Rarity,
                    ItemStatID.GuaranteedBounce, out var value)) {
                return Mathf.RoundToInt(value);
            }
            return 0;
        }

        /// <summary>
        /// Geometric roll: it keeps adding bounces while each roll passes, capped at maxBounce.
        /// Example: chance 0.5 with max 3 gives 0 half the time and 3 one time in eight. A chance
        /// of 0 or below, or a max of 0, always gives 0.
        /// </summary>
        private int EstimateChangeBasedBounce(float bounceChance, int maxBounce) {
            int bounceCount = 0;
            while (UnityEngine.Random.Range(0f, 1f) < bounceChance && bounceCount < maxBounce) {
                bounceCount++;
            }
            return bounceCount;
        }

        /// <summary>
        /// Averages 1000 samples by default. The result is the mean, not the median.
        /// </summary>
        private float EstimateMedianChangeBasedBounce(float bounceChance, int maxBounce, int iteration = 1000) {
            // Example: chance 0.5 and max 3 average about 0.875 (0.5 + 0.25 + 0.125) over many
            // samples.
            float sum = 0f;
            for (int i = 0; i < iteration; i++) {
                sum += EstimateChangeBasedBounce(bounceChance, maxBounce);
            }
            return sum / iteration;
        }

        /// <summary>
        /// Pierce count starts at 1, or base plus intrinsic for the counting and on-crit modes.
        /// Character pierce is rounded and power-up pierces are added. Example: base 2, intrinsic
        /// 1, character 0.6 and power-up 1 give 5.
        /// </summary>
        public override AttackComponent CreateAttackComponent() {
            int pierceCount;
            switch (weaponShotType.passthroughMode) {
                case WeaponShot.PassthroughMode.None:
                    pierceCount = 1;
                    break;
                case WeaponShot.PassthroughMode.Always:
                    pierceCount = 1;
                    break;
                case WeaponShot.PassthroughMode.Counting:
                    pierceCount = weaponShotType.passthroughCount + IntrinsicPierces;
                    break;
                case WeaponShot.PassthroughMode.OnCrit:
                    pierceCount = weaponShotType.passthroughCount + IntrinsicPierces;
                    break;
                default:
                    pierceCount = 1;
                    break;
            }
            // Character pierce is rounded, not floored. Example: 1.4 adds 1 and 1.6 adds 2.
            pierceCount += Mathf.RoundToInt(_statProvider.CharacterStat.pierce);
            pierceCount += PowerUpPierces;
            
            // multihit is on whenever bounces or homing are enabled, even if the bounce roll later
            // gives 0. passthroughCount may still be replaced by ConfigureBounces.
            var attackComp = new AttackComponent
            {
                weapon = _instancedItem.ItemData.ItemID,
                itemInstanceID = _instancedItem.InstanceID,
                damage = _statProvider.GetWeaponDamage(_weaponData, _instancedItem.Rarity, _instancedItem),
                force = _statProvider.GetWeaponKnockback(_weaponData, _instancedItem.Rarity),
                forceOrigin =  Origin,
                impactType = weaponShotType.projectileImpactType,
                shakeType = shakeType,
                alwayPassthrough = weaponShotType.passthroughMode == WeaponShot.PassthroughMode.Always,
                passthroughCount = pierceCount,
                ratioDamagePassThrough = _statProvider.GetWeaponPierceDamageReduce(_instancedItem),
                
                critChance = _statProvider.GetWeaponCritChance(_weaponData, _instancedItem.Rarity, _instancedItem),
                critModifier = _statProvider.GetWeaponCritModifier(_weaponData, _instancedItem.Rarity, _instancedItem),
                lifesteal = _statProvider.GetWeaponLifeStealChance(_weaponData, _instancedItem.Rarity, _instancedItem),

                multihit = enableBounces || enableHoming,
                isHit = false,
                manually = false,
                chanceGiveItemOnHit = GetChanceGiveItemOnHit(),
                procData2 = GetAdditionProcData(),
                killTrack = KillTrack,
                extraLifeStealOnKill = GetExtraLifeStealEnemiesDead(),
                passthroughOnCrit = weaponShotType.passthroughMode == WeaponShot.PassthroughMode.OnCrit,
                superCritChance = _statProvider.GetWeaponSuperCritChance(_weaponData, _instancedItem.Rarity, _instancedItem),
                superCritModifier = _statProvider.GetWeaponSuperCritModifier(_weaponData, _instancedItem.Rarity, _instancedItem),
            };

            // cleanByDislocating is set only when both the clean mode and dislocating are enabled.
            if (enableProjectileCleanMode)
            {
                if(enableCleanByDislocating)
                {
                    attackComp.cleanByDislocating = true;
                }
            }

            // The behavior sees the fully built component, with pierce, crit and clean settings in
            // place.
            if (rangedBehavior != null && rangedBehavior.IsBehaviorDefined(AttackBehaviorID.PostProcessAttackComponent))
            {
                rangedBehavior.PostProcessAttackComponent(ref attackComp);
            }
            
            // Must run after the behavior's post-process, because it sets the proc fields last.
            LastConfigAttackComponent(ref attackComp);
            
            return attackComp;
        }
        
        /// <summary>
        /// chung cho ca spawn muzzle proc, nen chac chan goi ham nay lan cuoi
        /// </summary>
        public void LastConfigAttackComponent(ref AttackComponent attackComponent)
        {
            // With the flag off, no proc fields are touched, so the behavior's post-process values
            // stay.
            if (enableProjectileOnProcHitChance)
            {
                // Normal projectiles force the proc handler when the item has the projectile tag
                // or homing is on. On-hit bonus projectiles carry the entity to discard and turn
                // off main proc handling, so they cannot chain more on-hit spawns.
                if (entityDiscardProcOnHit.Equals(Entity.Null))
                {
                    attackComponent.forceProcEventHandler = HasProjectilesTag() || enableHoming;
                }
                else
                {
                    attackComponent.cantDoMainProcEventHandler = true;
                    attackComponent.useDiscardAtk = true;
                    attackComponent.enProc = entityDiscardProcOnHit; 
                    attackComponent.forceProcEventHandler = enableHoming; 
                }
            }
            
        }

        /// <summary>
        /// Scans the item's tags on each call. LastConfigAttackComponent calls it once for every
        /// normal projectile.
        /// </summary>
        private bool HasProjectilesTag()
        {
            foreach (var tag in _instancedItem.ListTag())
            {
                if (tag.value == projectileTagValue)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Three independent steps, run in order: on-hit bonus spawn, the behavior's ProcOnHit,
        /// then homing retarget. A proc can trigger all three.
        /// </summary>
        public override void HandleProc(ProcPoint procPoint) {
            // A proc from a projectile marked cantDoMainProcEventHandler skips the on-hit spawn,
            // which stops runaway chains.
            if (enableProjectileOnProcHitChance && !procPoint.cantDoMainProcEventHandler)
            {
                RangedWeaponProcOnHit(procPoint);
            }
            
            if (rangedBehavior != null && rangedBehavior.IsBehaviorDefined(AttackBehaviorID.ProcOnHit))
            {
                rangedBehavior.ProcOnHit(procPoint);
            }
            
            if (enableHoming)
            {
                HanleProcOnHitHoming(procPoint);
            }
        }

        /// <summary>
        /// useDiscardAtk and enProc are set on any projectile that has both components, even when
        /// it is not homing. Only homing projectiles are retargeted.
        /// </summary>
        private void HanleProcOnHitHoming(ProcPoint procPoint)
        {
            // The change is deferred to the task master's update, outside the current proc
            // handling. The projectile may have despawned by then, so its existence is checked
            // again.
            taskMasterSystem.AddUpdateCallback(() =>
            {

                if (entityManager.Exists(procPoint.atkEn))
                {
                    if (entityManager.HasComponent<AttackComponent>(procPoint.atkEn) && entityManager.HasComponent<ProjectileComponent>(procPoint.atkEn))
                    {
                        var attackComponent = entityManager.GetComponentData<AttackComponent>(procPoint.atkEn);
                        attackComponent.useDiscardAtk = true;
                        attackComponent.enProc = procPoint.enProc;

                        var projectileComponent = entityManager.GetComponentData<ProjectileComponent>(procPoint.atkEn);
                        if (projectileComponent.homing)
                        {
                            var range = _statProvider.GetWeaponRange(_weaponData, _instancedItem.Rarity, _instancedItem);
                            // Searches around the entity that was hit, from
                            // minRadiusFindingNewEnemy out to the weapon range, for up to
                            // countFindingNewEnemies candidates.
                            var targets = _proximityProvider.NearestTargetsAroundLocation(procPoint.entityPosition,
                                homingConfiguration.minRadiusFindingNewEnemy, range,
                                homingConfiguration.countFindingNewEnemies);

                            var found = false;
                            if (targets.Length > 0)
                            {
                                for (var i = 0; i < targets.Length; i++)
                                {
                                    // Retargets to the nearest candidate that is not the entity
                                    // just hit. With none left, the target becomes Null.
                                    if (!targets[i].entity.Equals(procPoint.enProc))
                                    {
                                        found = true;
                                        // A large negative Y in the previous homing direction acts
                                        // as a reset marker for the homing system.
                                        projectileComponent.previousHomingDirection = new float3(0, -1000, 0);
                                        projectileComponent.targetEntity = targets[i].entity;
                                        break;
                                    }
                                }
                            }

                            if (!found)
                            {
                                projectileComponent.targetEntity = Entity.Null;
                            }
                        }

                        // Both components are written back even if no retarget happened, so the
                        // discard settings always take effect.
                        entityManager.SetComponentData<AttackComponent>(procPoint.atkEn, attackComponent);
                        entityManager.SetComponentData<ProjectileComponent>(procPoint.atkEn, projectileComponent);
                    }
                }
            });
        }

        /// <summary>
        /// Example: an amount of 3 and 2 candidates found. Two shots go to those candidates and the
        /// third aims at a random offset from the hit point. An amount of 0 spawns nothing but
        /// still runs the search.
        /// </summary>
        private void RangedWeaponProcOnHit(ProcPoint procPoint) {
            if (RGUtility.Chancef(ChanceProjectilesOnProcHit)) {
                var weaponRange = _statProvider.GetWeaponRange(_weaponData, _instancedItem.Rarity, _instancedItem);
                int power = ProjectilesOnHitAmount;
                // Asks for power + 5 candidates. Each shot takes one at random and removes it, so
                // no two shots share a target. Once they run out, shots aim at a random point
                // within ±1 of the hit.
                var targets = _proximityProvider.NearestTargetsAroundLocation(procPoint.entityPosition, 0.1f, weaponRange, power + 5);
                var random = URandom.CreateSeeded();

                for (int shotIdx = 0; shotIdx < power; shotIdx++) {
                    float3 targetSpawn = procPoint.position;
                    var enTarget = Entity.Null;
                    float3 position;
                    if (targets.Length == 0) {
                        position = targetSpawn + new float3(random.NextFloat(-1f, 1f), random.NextFloat(-1f, 1f), random.NextFloat(-1f, 1f));
                    } else {
                        int index;
                        var target = targets.PickIndex(out index);
                        position = target.position;
                        enTarget = target.entity;
                        targets.RemoveAt(index);
                    }
                    // Each on-hit shot is its own delayed bonus spawn of one projectile, fired
                    // from the hit position.
                    SpawnProjectileBonus((1), targetSpawn, position, enTarget, intervalExtraProjectilesBonusOnHit, extraProjectilesOnHitBonusSpawnPosJitter, extraProjectilesOnHitBonusJitter, () => {
                        entityDiscardProcOnHit = procPoint.enProc;
                    }, () => {
                        entityDiscardProcOnHit = Entity.Null;
                    }, procBonus: true, atkID: procPoint.atkID);
                }
                // The list can be disposed here, because each bonus spawn has already captured its
                // position and entity by value.
                targets.Dispose();
            }
        }

        /// <summary>
        /// cleanDistance is the weapon range plus bonusCleanDistance. Example: range 10 and bonus 2
        /// give 12. bounces starts at 0 and is set later by ConfigureBounces.
        /// </summary>
        public virtual ProjectileComponent CreateProjectileComponent(Vector3 direct, Vector3 spawnPosition, (Vector3 p2, Vector3 p3) points, Vector3 targetPosition, Quaternion projectileOffsetRotate, ProjectileOrbitType projectileOrbitType, ImpactType impactType, bool lockAtGround)
        {
            var projectileComponent = new ProjectileComponent
            {
                projectileOrbitType = projectileOrbitType,
                impactType = impactType,
                direction = direct,
                speed = protoSpeed,
                speedIncreaseOverTime = speedIncreaseOverTime,
                destroyManual = false,
                
                lockAtGroundLevel = lockAtGround,

                changeCleanDistance = true,
                cleanDistance = _statProvider.GetWeaponRange(WeaponData, _instancedItem.Rarity, _instancedItem) + bonusCleanDistance,
                t = 0f,
                startPosition = spawnPosition,
                p2 = points.p2,
                p3 = points.p3,
                targetPosition = targetPosition,
                offsetRotate = projectileOffsetRotate,
                orientAlongCurve = projectileOrbitType == ProjectileOrbitType.CurveTypeOrientTowardDirection,
                bounces = 0
            };

            // The clean mode is written only when enabled. Otherwise the component keeps its
            // default value.
            if (enableProjectileCleanMode)
            {
                projectileComponent.cleanMode = projectileCleanMode;
            }
           
            // The behavior runs before bounces and homing are applied, so it cannot keep its own
            // values for those fields.
            if (rangedBehavior != null && rangedBehavior.IsBehaviorDefined(AttackBehaviorID.PostProcessProjectileComponent))
            {
                rangedBehavior.PostProcessProjectileComponent(ref projectileComponent);
            }

            return projectileComponent;
        }

        /// <summary>
        /// Looks for the controller on the visual's root only, unlike RangedWeaponController, which
        /// also searches children.
        /// </summary>
        [CanBeNull]
        public Transform GetMountingTransform()
        {
            if (weaponTransform != null)
            {
                var weaponController = weaponTransform.GetComponent<RangedWeaponControllerBase>();
                if (weaponController != null && weaponController.ProjectileMountingTransform != null)
                {
                    return weaponController.ProjectileMountingTransform;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Read when each projectile spawns, so the position follows the mounting transform as the
        /// weapon animates.
        /// </summary>
        public Vector3 GetSpawnPosition()
        {
            if (weaponTransform != null)
            {
                var weaponController = weaponTransform.GetComponent<RangedWeaponControllerBase>();
                if (weaponController != null && weaponController.ProjectileMountingTransform != null)
                {
                    return weaponController.ProjectileMountingTransform.position;
                }
            }

            // Fallback when the controller has no mounting transform: 1.5 above Origin.
            return Origin + new Vector3(0, 1.5f, 0);
        }

        /// <summary>
        /// First ExtraProjectiles power-up, rounded. Added to the shot count in
        /// GuaranteedBonusProjectiles-style modes or on a passed chance roll.
        /// </summary>
        public int BonusProjectiles
        {
            get
            {
                if (_instancedItem.PowerUps != null)
                {
                    var index = _instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.ExtraProjectiles);
                    if (index != -1)
                    {
                        return Mathf.RoundToInt(_instancedItem.PowerUps[index].value);
                    }
                }

                return 0;
            }
        }
        
        /// <summary>
        /// First ChanceProjectiles power-up. GetShotsPerAttack rolls it to decide on a bonus
        /// volley.
        /// </summary>
        public float ChanceProjectiles
        {
            get
            {
                if (_instancedItem.PowerUps != null)
                {
                    var index = _instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.ChanceProjectiles);
                    if (index != -1)
                    {
                        return _instancedItem.PowerUps[index].value;
                    }
                }

                return 0f;
            }
        }
        
        /// <summary>
        /// First ChanceProjectilesOnHit power-up. RangedWeaponProcOnHit rolls it on each proc.
        /// </summary>
        public float ChanceProjectilesOnProcHit
        {
            get
            {
                if (_instancedItem.PowerUps != null)
                {
                    var index = _instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.ChanceProjectilesOnHit);
                    if (index != -1)
                    {
                        return _instancedItem.PowerUps[index].value;
                    }
                }

                return 0f;
            }
        }

        /// <summary>
        /// The value is truncated by the cast, not rounded. Example: 2.9 gives 2 on-hit
        /// projectiles.
        /// </summary>
        public int ProjectilesOnHitAmount
        {
            get
            {
                if (_instancedItem.PowerUps != null)
                {
                    int index = _instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.ProjectilesOnHitAmount);
                    if (index != -1)
                    {
                        return (int)_instancedItem.PowerUps[index].value;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// An intrinsic ExtraProjectiles stat replaces shotsPerAttack instead of adding to it.
        /// Power-up bonus projectiles are added always or by chance, depending on the mode.
        /// </summary>
        public int GetShotsPerAttack(out int bonusProjectilesPowerUp)
        {
            // Example: shotsPerAttack 1, intrinsic ExtraProjectiles 3 and 2 bonus projectiles in a
            // non-chance mode give 5 shots.
            int shots = shotsPerAttack;
            if (_instancedItem != null)
            {
                if (_instancedItem.GetIntrinsicStat(ItemStatID.ExtraProjectiles, out var extraProjectiles))
                {
                    shots = Mathf.RoundToInt(extraProjectiles);
                }
            }
            
            if (shotsPerAttackBonusMode == ShotsPerAttackBonusMode.Chance)
            {
                shots = RGUtility.Chancef(shotsPerAttackBonusChance) ? shots + BonusProjectiles : shots;
            }
            else
            {
                shots = shots + BonusProjectiles;
            }

            // On a chance success with scatter set to bonus mode, the bonus volley repeats the
            // full shot count. Otherwise it is one projectile.
            if (RGUtility.Chancef(ChanceProjectiles))
            {
                if (enableScatterShot)
                {
                    bonusProjectilesPowerUp = scatterShotConfiguration.scatterShotBonusMode == ScatterShotBonusMode.BonusProjectiles ? shots : 0;
                }
                else
                {
                    bonusProjectilesPowerUp = 1;
                }
            }
            else
            {
                bonusProjectilesPowerUp = 0;
            }

            return shots;
        }
        // va cham: spawnPosJitter, angleJitter.
        // vi tri ban: spawnPosJitter, angleJitter.
        private void SpawnProjectileBonus(int bonusCount, Vector3 spawnPosition, Vector3 targetPosition, Entity targetEntity, float interval, Vector3 spawnPosJitter, Vector3 angleJitter, Action hookIn = null, Action hookOut = null, bool procBonus = false, int atkID = -1)
        {
            // Each call builds its own sequence that waits interval, then spawns bonusCount
            // projectiles in one callback. SetAutoKill(false) keeps finished sequences alive so
            // IsComplete can be checked below, and Shutdown kills any still pending.
            var sequence = DOTween.Sequence();
            sequence.AppendInterval(interval).AppendCallback(() =>
            {
                var origin = spawnPosition;
                for (int projIdx = 0; projIdx < bonusCount; projIdx++) {
                    // spawnPosition is the captured parameter, so it is reset from origin each
                    // time. Without the reset, jitter would pile up across projectiles.
                    spawnPosition = origin;
                    spawnPosition += RGUtility.RandomJitter(spawnPosJitter);
                    Vector3 targetPos = targetPosition;
                    // Rotates the spawn-to-target vector by random Euler angles and re-anchors it
                    // at the spawn point. The distance to the target is kept, and only the aim
                    // changes.
                    Vector3 jitter = Quaternion.Euler(RGUtility.RandomJitter(angleJitter)) * (targetPos - spawnPosition);
                    targetPos = jitter + spawnPosition;
                    // The hooks bracket each spawn. The on-hit path uses them to set
                    // entityDiscardProcOnHit only while that projectile's attack component is
                    // built.
                    hookIn?.Invoke();
                    // Bonus projectiles never spawn a muzzle effect.
                    SpawnProjectile(targetEntity, spawnPosition, targetPos,projIdx, bonusCount, spawnMuzzle: false, procBonus: procBonus, atkID: atkID);
                    hookOut?.Invoke();
                }
            }).SetAutoKill(false);
            
            // i-- makes up for RemoveAt shifting the next element into index i.
            for (int i = 0; i < bonusProjectileSequence.Count; i++)
            {
                if (bonusProjectileSequence[i].IsComplete())
                {
                    bonusProjectileSequence[i].Kill(false);
                    bonusProjectileSequence.RemoveAt(i);
                    i--;
                }
            }
            bonusProjectileSequence.Add(sequence);
        }
        
        /// <summary>
        /// Spawning order: adjust the target, then jitter and spread the direction, then either
        /// hand off to the behavior or build the entity, then spawn the muzzle.
        /// </summary>
        protected virtual void SpawnProjectile(Entity targetEntity, Vector3 spawnPosition, Vector3 targetPosition, int projectileIdx, int projectileCount, bool spawnMuzzle = true, bool procBonus = false, int atkID = -1)
        {
            _projectileShootCounter++;
            // Only extra projectiles re-pick a cached target. Index 0 keeps the original aim.
            if (projectileIdx > 0 && projectileSeekIndividualTargets)
            {
                targetPosition = _targetFinder.FindCachedTarget(targetPosition);
            }
            
            // Target height is forced to attackYPosition before direction, curve and homing are
            // set up.
            targetPosition.y = attackYPosition;
            
            // Burst jitter is added to both the aim point and the spawn point, per projectile, and
            // applies in every attack path when enabled.
            if (enableBurstShot)
            {
                targetPosition += RGUtility.RandomJitter(burstShotConfiguration.aimJitter);
                spawnPosition += RGUtility.RandomJitter(burstShotConfiguration.spawnPositionJitter);
            }
            
            // Direction is computed on the pinned-Y plane, so projectiles fly level no matter the
            // spawn height.
            var direct = (targetPosition.ToPinnedY() - spawnPosition.ToPinnedY()).normalized;
            
            if (enableScatterShot)
            {
                // With arcBasedOnAmount the arc grows with the count. Example: arcByAmount 5 with
                // 4 projectiles gives 20.
                var arc = scatterShotConfiguration.arcBasedOnAmount ? scatterShotConfiguration.arcByAmount * projectileCount : scatterShotConfiguration.arc; 
                // Even distribution spaces the projectiles across the arc by index. Otherwise each
                // one gets an independent random yaw.
                if (scatterShotConfiguration.distributeEvenly)
                {
                    direct = direct.SpreadedDirectionInArc(arc, projectileIdx, projectileCount);
                }
                else
                {
                    var directionOffset = Quaternion.Euler(0, UnityEngine.Random.Range(-arc, arc), 0f);
                    // In random scatter mode projectile 0 stays on the true aim line and the
                    // others get a random yaw within ±arc.
                    direct = projectileIdx == 0 ? direct : directionOffset * direct;
                }

                // Extra scatter angle jitter is applied after the spread, including to projectile
                // 0.
                direct = Quaternion.Euler(RGUtility.RandomJitter(scatterShotConfiguration.angleJitter)) * direct;
            }
            
            if (enableBurstShot)
            {
                direct = Quaternion.Euler(RGUtility.RandomJitter(burstShotConfiguration.angleJitter)) * direct;
            }
            
            // Curved, direction-oriented projectiles aim at ground level. That same orbit type
            // also sets lockAtGround.
            if (weaponShotType.projectileOrbitType == ProjectileOrbitType.CurveTypeOrientTowardDirection)
            {
                targetPosition.y = 0f;
            }

            // Tracking is set before the spawn hand-off, so a behavior that also spawns can use
            // it.
            if (rangedBehavior != null && rangedBehavior.IsBehaviorDefined(AttackBehaviorID.SetTrackingEntity))
            {
                rangedBehavior.SetTrackingEntity(targetEntity);
            }
            
            // A behavior that defines SpawnProjectile takes over all of the spawning. It returns
            // before the muzzle spawn below, so the behavior owns the muzzle too.
            if (rangedBehavior != null && rangedBehavior.IsBehaviorDefined(AttackBehaviorID.SpawnProjectile))
            {
                rangedBehavior.SpawnProjectile(spawnPosition, targetPosition, spawnMuzzle, projectileIdx);
                return;
            }
            else
            {   
                Entity entity;
                
                // A behavior can supply its own entity, for example a different one for proc bonus
                // spawns. Otherwise attackEntity is cloned.
                if (rangedBehavior != null && rangedBehavior.IsBehaviorDefined(AttackBehaviorID.CustomProjectileEntity))
                {
                    entity = rangedBehavior.CustomProjectileEntity(procBonus, atkID);
                }
                else
                {
                    entity = entityManager.Instantiate(attackEntity);
                }

                // The projectile starts projectileScaleForwardDistance ahead of the spawn point
                // along the level direction.
                var pos = spawnPosition + direct * weaponShotType.projectileScaleForwardDistance;
                entityManager.SetComponentData(entity, new Translation {Value = pos});
                // projectileOffsetRotate corrects the model's facing after LookRotation aligns it
                // with the shot.
                var rot = Quaternion.LookRotation(direct) * weaponShotType.projectileOffsetRotate;
                entityManager.SetComponentData(entity, new Rotation {Value = rot});
                
                // A new attack component is built for every projectile, so random bounce rolls and
                // proc settings differ per projectile.
                var attackComp = CreateAttackComponent();
                // Proc data is added only when the weapon has a proc effect or one is forced.
                // LastConfigAttackComponent has already run inside CreateAttackComponent.
                if (hasProcEffect || ForceProcEffect)
                {
                    ConfigureProcData(ref attackComp);
                }
                
                // Control points use the pinned target, which is ground level for the
                // curve-oriented orbit type.
                var points = GetP2P3(weaponShotType.projectileCurveType, spawnPosition, targetPosition);
                var projectileComponent = CreateProjectileComponent(direct, spawnPosition, points, targetPosition, weaponShotType.projectileOffsetRotate, weaponShotType.projectileOrbitType, weaponShotType.projectileImpactType, weaponShotType.projectileOrbitType == ProjectileOrbitType.CurveTypeOrientTowardDirection);
                
                // Bounces and homing are applied after CreateProjectileComponent, so they override
                // the behavior's post-process of those fields.
                if (enableBounces) {
                    ConfigureBounces(ref attackComp, ref projectileComponent);
                }
                if (enableHoming) {
                    ConfigureHoming(ref projectileComponent, targetEntity);
                }
                
                // Both components must be set on the entity after bounces and homing, because
                // those change the local copies.
                entityManager.SetComponentData(entity, attackComp);
                entityManager.SetComponentData(entity, projectileComponent);
                
                
                // The behavior can change the scale, and it receives the entity manager and entity
                // to act on.
                float scale = weaponShotType.projectileScale;
                if (rangedBehavior != null && rangedBehavior.IsBehaviorDefined(AttackBehaviorID.CustomProjectileScale))
                {
                    scale = rangedBehavior.CustomProjectileScale(ref entityManager, entity, scale);
                }
                
                // CompositeScale is set when present and added otherwise, so it works with prefabs
                // either way.
                if (entityManager.HasComponent<CompositeScale>(entity)) {
                    entityManager.SetComponentData(entity, new CompositeScale{ Value = float4x4.Scale(scale) });
                }
                else {
                    entityManager.AddComponentData(entity, new CompositeScale{ Value = float4x4.Scale(scale) });
                }

                // A fixed axis spins around world up. Otherwise the axis is the horizontal
                // perpendicular of the level direction.
                if (weaponShotType.enableSpinning)
                {
                    // Spinning is configured only if the prefab already carries SpinningComponent.
                    // It is never added here.
                    if (entityManager.HasComponent<SpinningComponent>(entity))
                    {
                        var spinningComponent = new SpinningComponent
                        {
                            angle = math.PI,
                            axis = weaponShotType.fixedSpinAxis ? math.up() : math.cross(direct, math.up()),
                            fixedSpinAxis = weaponShotType.fixedSpinAxis,
                            speed = weaponShotType.spinSpeed
                        };
                        
                        entityManager.SetComponentData(entity, spinningComponent);
                    }
                }
            }
            
            // Runs only on the non-behavior path.
            SpawnMuzzle(spawnMuzzle, projectileIdx, direct, spawnPosition, projectileMuzzleID);
        }

        /// <summary>
        /// Only the first projectile of a call with spawnMuzzle set gets a muzzle, so a multi-shot
        /// shows one effect.
        /// </summary>
        public void SpawnMuzzle(bool spawnMuzzle, int projectileIdx, Vector3 direction, Vector3 spawnPosition, MuzzleID muzzleID)
        {
            if (spawnMuzzle && projectileIdx == 0)
            {
                if (muzzleID != MuzzleID.None)
                {
                    _impactSpawner.SpawnMuzzle(muzzleID, spawnPosition + direction * distanceMuzzle,
                        quaternion.LookRotationSafe(direction, math.up()));
                }
            }
        }

        private void TestAttack(float maxRadius = 10f, float minRadius = 5f) {
            var randomPosition = RGUtility.RandomPositionNearby(Origin, maxRadius, minRadius);
            if (attackPattern == RangedAttackPattern.Shot) {
                WeaponAttackShot(randomPosition, Entity.Null);
            }
            if (attackPattern == RangedAttackPattern.Thrown) {
                AttackThrown(randomPosition);
            }
        }

        private void ClearProjectileShootCounter() {
            _projectileShootCounter = 0; // start new weapon attack
        }

        /// <summary>
        /// Burst sequence: blend the weapon in, set the attack state, fire one projectile per shot
        /// spaced by intervalPerShot, blend out, then release the anchor, hide the weapon and end
        /// the action.
        /// </summary>
        protected virtual void AttackShotBurst(Vector3 targetPosition, Entity targetEntity) {
            // The start point is Origin raised to attackYPosition. The target is pinned to the
            // same height, so the direction is level.
            var origin = Origin + new Vector3(0f, attackYPosition, 0f);
            targetPosition.y = attackYPosition;
            _targetAttackPosition = targetPosition;

            var direct = Vector3.Normalize(targetPosition - origin);
            var position = origin + direct * weaponShotType.weaponScaleForwardDistance;
            // weaponOffsetY is an absolute world height, not an offset from origin.
            position.y = weaponShotType.weaponOffsetY;

            var rotation = Quaternion.LookRotation(direct);

            // This local GameObject shadows the field. The field is still reached through
            // this.weaponTransform.
            var weaponTransform = this.weaponTransform.gameObject;
            weaponTransform.transform.position = position;
            weaponTransform.transform.rotation = rotation;
            var rangedController = weaponTransform.GetComponent<RangedWeaponControllerBase>();

            if (kickBackAmount > 0)
            {
                _kickbackDirection = -direct;
            }

            if (attachToPlayer)
            {
                _kickbackTimer = weaponShotType.weaponAppearSpeed;
            }

            if (rangedController)
            {
                rangedController.ResetState();
            }
            
            // BeginAction runs before the weapon is shown and before the sequence starts.
            BeginAction();
            SetWeaponActive(true);
            
            // The blender is built against the item's mounting slot and starts at weight 1.
            var mountingSlot = _statProvider.GetMountingSlot(_instancedItem);
            var blender = new ItemTransformBlend(weaponTransform.transform, mountingSlot);
            blender.UpdateTarget = true;
            blender.Rebuild();
            blender.ApplyWeight(1f);

            var seq = DOTween.Sequence();
            sequence = seq;

            // The blend weight goes from 1 to 0 over weaponAppearSpeed. The follow update runs
            // every step so the weapon tracks the anchor while it blends.
            seq.Append(DOTween.To(() => 1f,
                x =>
                {
                    UpdateFollow(true);
                    blender.ApplyWeight(x);
                }, 0.0f, weaponShotType.weaponAppearSpeed)
                .SetEase(weaponShotType.weaponAppearEase));

            seq.AppendCallback(() =>
            {
                if (rangedController)
                {
                    rangedController.SetAttackState();
                }
            });
            
            // Bursts space shots by intervalPerShot. Each shot re-reads the spawn position,
            // because the weapon can move between shots. The bonus volley count is computed but
            // not spawned here.
            var shots = GetShotsPerAttack(out var bonusProjectilesPowerUp);
            for (int shotIdx = 0; shotIdx < shots; shotIdx++)
            {
                var idx = shotIdx;
                seq.AppendCallback(() =>
                {
                    PlayAttackSFX();
                    var spawnPos = GetSpawnPosition();
                    SpawnProjectile(targetEntity, spawnPos , targetPosition, idx, shots);
                });

                seq.AppendInterval(burstShotConfiguration.intervalPerShot);
            }
            
            // Blends from 0 back to 1 over weaponDisappearSpeed, which reverses the appear blend
            // before cleanup.
            seq.Append(
                blender.DoBlendWeight(0, 1, weaponShotType.weaponDisappearSpeed)
                    .SetEase(weaponShotType.weaponDisappearEase));
            
            // Clears sequence before EndAction so Shutdown will not try to kill a finished
            // sequence.
            seq.AppendCallback(() =>
            {
                sequence = null;
                if (_anchorHandle.HasValue)
                {
                    _anchorProvider.ReleasePersistentAnchor(_anchorHandle.Value);
                }
                _anchorHandle = null;
                SetWeaponActive(false);
                blender.ApplyWeight(0f);
                EndAction();
            });
        }

        /// <summary>
        /// When the cooldown ends without an activation, the controller returns to its ready state.
        /// This needs a controller on the visual's root.
        /// </summary>
        protected override void OnCooldown(bool activated) {
            if (!activated) {
                weaponTransform.GetComponent<RangedWeaponControllerBase>().SetReadyState();
            }
        }

        /// <summary>
        /// Shot sequence: pose and scale the weapon, take an anchor if needed, show it, play an
        /// optional appear tween, fire all shots in one callback, hold for the appear duration,
        /// play an optional disappear, fit the time scale to the cooldown, then clean up.
        /// </summary>
        protected virtual void WeaponAttackShot(Vector3 targetPosition, Entity targetEntity) {
            var origin = this.weaponTransform.position;
            targetPosition.y = attackYPosition;
            
            _targetAttackPosition = targetPosition;
            // Direction is flattened to the XZ plane, so the weapon yaws toward the target and
            // never pitches.
            var direct = Vector3.Normalize((targetPosition - origin).ToPinnedY());
            // Each axis gets an independent random rotation within ±jitterWeaponRotateRandomAxis
            // degrees. Example: (0, 10, 0) gives a yaw error of up to 10°.
            float rx = UnityEngine.Random.Range(-weaponShotType.jitterWeaponRotateRandomAxis.x, weaponShotType.jitterWeaponRotateRandomAxis.x);
            float ry = UnityEngine.Random.Range(-weaponShotType.jitterWeaponRotateRandomAxis.y, weaponShotType.jitterWeaponRotateRandomAxis.y);
            float rz = UnityEngine.Random.Range(-weaponShotType.jitterWeaponRotateRandomAxis.z, weaponShotType.jitterWeaponRotateRandomAxis.z);
            var jitter = Quaternion.Euler(rx, ry, rz);
            
            // Order is aim, then jitter in the aimed frame, then the model offset.
            var rot = Quaternion.LookRotation(direct) * jitter * weaponShotType.weaponOffsetRotate;

            var weaponTransform = this.weaponTransform.gameObject;

            // A behavior can apply the rotation in its own way. It receives the computed rotation.
            if (rangedBehavior != null && rangedBehavior.IsBehaviorDefined(AttackBehaviorID.CustomRotation))
            {
                rangedBehavior.CustomRotation(this.weaponTransform, rot);
            }
            else
            {
                this.weaponTransform.rotation = rot;
            }

            // Dividing by the parent's lossy X scale keeps the world size at weaponScale once
            // mounted. This assumes the parent is scaled uniformly.
            if (this.weaponTransform.parent == null)
            {
                this.weaponTransform.localScale = Vector3.one * weaponShotType.weaponScale;
            }
            else
            {
                this.weaponTransform.localScale = Vector3.one * weaponShotType.weaponScale / this.weaponTransform.parent.lossyScale.x;
            }

            // The controller is read from the visual's root. All controller steps below are
            // skipped when it is missing.
            var rangedController = weaponTransform.GetComponent<RangedWeaponControllerBase>();

            if (kickBackAmount > 0)
            {
                _kickbackDirection = -direct;
            }

            // The anchor is acquired only when none is held. In unholster mode
            // RequirePersistentAnchorForAttack returns false, because Unholster already took one.
            if (attachToPlayer)
            {
                if (!_anchorHandle.HasValue)
                {
                    if (RequirePersistentAnchorForAttack())
                    {
                        _anchorHandle = _anchorProvider.GetPersistentAnchor(this);
                        UpdatePosition();
                    }
                }

                _kickbackTimer = weaponShotType.weaponAppearSpeed;
            }

            if (rangedController)
            {
                rangedController.ResetState();
            }

            BeginAction();

            // In unholster mode the weapon is already active from Unholster.
            if (!IsUnHolsterRequired())
            {
                SetWeaponActive(true);
            }

            var seq = DOTween.Sequence();
            sequence = seq;

            Tween appearTween = null;
            // Appear and disappear tweens come from the controller only when it reports an
            // override. Otherwise those phases are left out.
            if (rangedController != null && rangedController.HasAppearOverride)
            {
                appearTween = rangedController.CreateAppearTween(
                    weaponShotType.weaponAppearSpeed, weaponShotType.weaponAppearEase,  targetPosition);
            }

            Tween disappearTween = null;
            if (rangedController != null && rangedController.HasDisappearOverride)
            {
                disappearTween =
                    rangedController.CreateDisappearTween(weaponShotType.weaponDisappearSpeed,
                        weaponShotType.weaponDisappearEase);
            }

            if (appearTween != null)
            {
                seq.Append(appearTween);
            }

            // Rolled once per attack, so scatter spread and the bonus volley are fixed before the
            // sequence plays.
            var shots = GetShotsPerAttack(out var bonusProjectilesPowerUp);
            // Every shot of one attack spawns in the same callback from one spawn position. The
            // shot index drives scatter spread and muzzle spawning, where only index 0 gets a
            // muzzle.
            seq.AppendCallback(() =>
            {
                BeginState(AttackState.Attack);
                UpdateFollow(true);
                PlayAttackSFX();
                var spawnPos = GetSpawnPosition();
                for (int shotIdx = 0; shotIdx < shots; shotIdx++)
                {
                    SpawnProjectile(targetEntity, spawnPos, targetPosition, shotIdx, shots, procBonus: false);
                }

                // The chance-based bonus volley is deferred by its own interval and tracked in
                // bonusProjectileSequence, so it can outlive this sequence.
                if (bonusProjectilesPowerUp > 0)
                {
                    SpawnProjectileBonus(bonusProjectilesPowerUp, spawnPos,
                        targetPosition, targetEntity, intervalProjectilesChanceBonus, projectilesChanceBonusSpawnPosJitter, projectilesChanceBonusJitter);
                }
            
                if (rangedController)
                {
                    rangedController.SetAttackState();
                }
            });
            
            
            // Joined with the shot callback, this empty tween makes the appear phase last at least
            // weaponAppearDuration before the disappear tween is appended.
            seq.Join(DOTween.To(() => 0.0f, x => x = 0.0f, 1, weaponShotType.weaponAppearDuration));
            
            
            // The behavior may add its own tweens to the sequence before the disappear tween is
            // appended.
            if (rangedBehavior != null && rangedBehavior.IsBehaviorDefined(AttackBehaviorID.CustomWeaponAppear))
            {
                rangedBehavior.CustomWeaponAppear(seq, weaponShotType.weaponAppearDuration);
            }

            if (disappearTween != null)
            {
                seq.Append(disappearTween);
            }
            
            // Duration is read after appear, shots, the join and the custom appear have all been
            // added. It runs before the final callback, which adds no time.
            float seqDuration = sequence.Duration();
            // The cooldown is read now, so the time scale fits the cooldown at the moment of the
            // attack.
            float cooldowTime = GetCooldown();

            // The multiplier scales only the duration used for the time-scale ratio, not the
            // tweens themselves.
            if (weaponShotType.useSequenceTimeScaleMultiplier)
            {
                seqDuration *= weaponShotType.sequenceTimeScaleMultiplier;
            }
            
            // seq of weapon shot should be slow down
            float seqTimeScale = seqDuration <= cooldowTime ? 1f : seqDuration / cooldowTime;
            if (!weaponShotType.noSequenceTimeScale)
            {
                sequence.timeScale = seqTimeScale;
            }

            // The cleanup callback goes last so the anchor is released and the weapon hidden only
            // after the disappear tween. In unholster mode the weapon stays mounted and visible
            // between attacks.
            seq.AppendCallback(() =>
            {
                sequence = null;
                if (!IsUnHolsterRequired())
                {
                    if (_anchorHandle.HasValue)
                    {
                        _anchorProvider.ReleasePersistentAnchor(_anchorHandle.Value);
                    }

                    _anchorHandle = null;
                    SetWeaponActive(false);
                }

                EndAction();
            });
        }
        
        /// <summary>
        /// False in unholster mode or when the controller says to ignore the persistent anchor.
        /// </summary>
        protected bool RequirePersistentAnchorForAttack()
        {
            if (IsUnHolsterRequired())
            {
                return false;
            }

            var controller = this.RangedWeaponController;
            // Assumes a controller is present; with no RangedWeaponControllerBase on the weapon
            // this reads null.
            if (controller.IgnorePersistentAnchor)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing when no anchor is held, so Shutdown can call it more than once.
        /// </summary>
        private void ReleaseHandles()
        {
            if (_anchorHandle.HasValue)
            {
                _anchorProvider.ReleasePersistentAnchor(_anchorHandle.Value);
                _anchorHandle = null;
            }
        }

        /// <summary>
        /// Runs two jobs each update: rotating toward the target during an attack, and refreshing
        /// the live-aim target while unholstered, mounted and idle.
        /// </summary>
        protected override void OnUpdate()
        {
            if (_attackState == AttackState.Attack)
            {
                UpdateFollow(false);
            }
            
            if (IsUnHolsterRequired() && !_isHolstered)
            {
                // The live-aim search runs only with a held anchor and no action in progress, so
                // the aim cannot change mid-attack.
                if (_anchorHandle.HasValue && !_isInAction)
                {
                    if (!HasAimLiveTarget || _aimUpdateTimer <= 0)
                    {
                        var weaponRange = _statProvider.GetWeaponRange(WeaponData, this.InstancedItem.Rarity, _instancedItem);
                        var angle = math.PI / 3f;
                        float customMin = 0;
                        if (rangedBehavior != null && rangedBehavior.IsBehaviorDefined(AttackBehaviorID.CustomMinRangeWeapon))
                        {
                            customMin = rangedBehavior.CustomMinRangeWeapon();
                        }
                        // With an existing target, the search is limited to a 60° (π/3) cone
                        // around it, so the aim does not jump across the field.
                        var cachedTarget = HasAimLiveTarget ? _targetFinder.FindNearTarget(currentPrioritySpotPriority, customMin, weaponRange, AimLiveTarget.position, angle) : _targetFinder.FindInitialTarget(currentPrioritySpotPriority, customMin, weaponRange);
                        if (cachedTarget.HasValue)
                        {
                            _aimLiveTarget = new LiveAimTarget
                            {
                                position = cachedTarget.Value.position,
                                entity = cachedTarget.Value.entity
                            };
                            
                            // After a hit the search pauses for 0.2 s. Without a target it
                            // searches every frame.
                            _aimUpdateTimer = 0.2f;
                        }
                    }
                    else
                    {
                        // The timer counts down only while a target is held.
                        _aimUpdateTimer -= Time.deltaTime;
                    }

                }
            }
        }


        
        /// <summary>
        /// The live-aim position is updated even during an action. The weapon turns only when no
        /// action is in progress.
        /// </summary>
        public override void AimAt(Vector3 position)
        {
            if (_aimLiveTarget.HasValue)
            {
                var t = _aimLiveTarget.Value;
                t.position = position;
                _aimLiveTarget = t;
            }
            
            if (!_isInAction)
            {
                var rot = Quaternion.LookRotation(
                              Vector3.Normalize((position - weaponTransform.position).ToPinnedY()), Vector3.up) *
                          weaponShotType.weaponOffsetRotate;
                // Framerate-scaled slerp. At aimSpeed 30 and 60 fps, t is 0.5 per frame. At 30 fps
                // or slower, t reaches 1 and the rotation snaps.
                weaponTransform.rotation = Quaternion.Slerp(weaponTransform.rotation, rot, aimSpeed * Time.deltaTime);   
            }
        }
        
        
        /// <summary>
        /// Moves the visual to the anchor's position only. Rotation is left alone.
        /// </summary>
        protected void UpdatePosition()
        {
            if (weaponTransform != null)
            {
                if (_anchorHandle.HasValue)
                {
                    var pos = _anchorHandle.Value.transform.position;
                    weaponTransform.position = pos;
                } 
            }

        }

        /// <summary>
        /// Turns the weapon only when attached, holding an anchor and with attachRotate set.
        /// Position is not changed here.
        /// </summary>
        protected void UpdateFollow(bool force)
        {
            // A non-short-circuit OR. Both operands are plain bools, so there is no side effect.
            if (_isInAction | force)
            {
                if (attachToPlayer)
                {
                    if (weaponTransform != null)
                    {
                        if (_anchorHandle.HasValue) {
                            if (attachRotate)
                            {
                                var rot = Quaternion.LookRotation(
                                              Vector3.Normalize((_targetAttackPosition - weaponTransform.position).ToPinnedY()),
                                              Vector3.up) *
                                          weaponShotType.weaponOffsetRotate;
                                weaponTransform.rotation = rot;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Spawns one entity at once with no sequence, so BeginAction and EndAction run in the same
        /// frame. The start point is a temporary anchor.
        /// </summary>
        [Obsolete]
        protected virtual void AttackThrown(Vector3 targetPosition) {
            var origin = _anchorProvider.GetTemporaryAnchor(0.5f);
            
            BeginAction();
            
            var entity = entityManager.Instantiate(attackEntity);
            var direct = Vector3.Normalize(targetPosition.ToPinnedY() - origin.ToPinnedY());
            var pos = origin + direct * throwConfiguration.weaponScaleForwardDistance;
            entityManager.SetComponentData(entity, new Translation {Value = pos});
            var rot = Quaternion.LookRotation(direct) * throwConfiguration.weaponOffsetRotate;
            entityManager.SetComponentData(entity, new Rotation {Value = rot});
            
            var attackComp = CreateAttackComponent();
            entityManager.SetComponentData(entity, attackComp);
            
            var points = GetP2P3(WeaponShot.ProjectileCurveType.Default, origin, targetPosition);
            // Thrown projectiles use a Plunge impact and the default curve, with no ground lock,
            // bounces or homing.
            var projectileComponent = CreateProjectileComponent(direct, origin, points, targetPosition, throwConfiguration.weaponOffsetRotate, throwConfiguration.projectileOrbitType, ImpactType.Plunge, false);
            entityManager.SetComponentData(entity, projectileComponent);
            
            if (entityManager.HasComponent<CompositeScale>(entity)) {
                entityManager.SetComponentData(entity, new CompositeScale{ Value = float4x4.Scale(throwConfiguration.weaponScale) });
            }
            else {
                entityManager.AddComponentData(entity, new CompositeScale{ Value = float4x4.Scale(throwConfiguration.weaponScale) });
            }
            
            
            if (throwConfiguration.enableSpinning)
            {
                if (entityManager.HasComponent<SpinningComponent>(entity))
                {
                    var spinningComponent = new SpinningComponent
                    {
                        angle = math.PI,
                        axis = math.cross(direct, math.up()),
                        speed = throwConfiguration.spinSpeed
                    };
                        
                    entityManager.SetComponentData(entity, spinningComponent);
                }
            }
            
            EndAction();
        }
        
        
        
        /// <summary>
        /// Returns the two inner control points p2 and p3 for a curve from p1 to p4. The curve type
        /// chooses the shape, and random values make each projectile's path differ.
        /// </summary>
        protected virtual (Vector3 p2, Vector3 p3) GetP2P3(WeaponShot.ProjectileCurveType curveType, Vector3 p1, Vector3 p4) {
            var distance = Vector3.Distance(p4, p1);
            var direct = Vector3.Normalize(p4 - p1);

            if (curveType == WeaponShot.ProjectileCurveType.CurveTypeI) {
                // CurveTypeI raises the first control point 2–3 units above the start, tilted up
                // to ±45° around the flight axis. The second lies halfway to the target.
                float rangeX = UnityEngine.Random.Range(-45, 45);
                float distOffset = UnityEngine.Random.Range(2f, 3f);
                Vector3 rDirect = Quaternion.AngleAxis(rangeX, direct) * Vector3.up;
                
                Vector3 offset1 = p1 + rDirect * distOffset;
                
                Vector3 offset2 = (offset1 + p4) / 2;
                return (offset1, offset2);
            }

            if (curveType == WeaponShot.ProjectileCurveType.CurveTypeII) {
                // The angle and rotation axis are drawn from the configured ranges.
                float angle = UnityEngine.Random.Range(weaponShotType.angleOffset.x, weaponShotType.angleOffset.y);
                float offsetAxis = UnityEngine.Random.Range(weaponShotType.angleAxis.x, weaponShotType.angleAxis.y);
                
                // For point 2, -45 - 45 degree maps to 1 unit distance, 45 - 90 degree maps to range unit distance ~ range/2 unit distance
                float distOffset = UnityEngine.Random.Range(weaponShotType.distanceP2.x, weaponShotType.distanceP2.y) *
                    math.remap(weaponShotType.angleOffset.x, weaponShotType.angleOffset.y, 1f, weaponShotType.rangeDistanceMapping, angle);
                Vector3 rDirect = Quaternion.AngleAxis(offsetAxis, direct) * Vector3.up;
                
                float normalizedAngle = 1;
                if (angle < 0) {
                    angle *= -1f;
                    normalizedAngle = -1f;
                }
                // The angle sign chooses whether p2 bends backward or forward along the flight
                // line. At |angle| ≥ 90 it lies fully on that line.
                Vector3 directRotated = Vector3.Slerp(rDirect, -direct * normalizedAngle, Mathf.Clamp01(angle / 90f));
                
                Vector3 offset1 = p1 + directRotated * distOffset;

                // p3 is the sum of p2 and p4 scaled, not a midpoint unless the scale is 0.5.
                Vector3 offset2 = ((offset1 + p4) * weaponShotType.scaleP3Relative_P2_P4);
                // Only the height of p3 is scaled by p3PosYMultiplier.
                offset2.y = offset2.y * weaponShotType.p3PosYMultiplier;
                return (offset1, offset2);
            }
            
            // Default curve: the control points sit at 3/5 and 4/5 of the way. Heights jitter by
            // ±2/3 and ±1/3 of the start height, so a start at Y 0 gives a flat curve.
            Vector3 offset1Default = p1 + direct * distance * 3f / 5f;
            offset1Default.y = p1.y + UnityEngine.Random.Range(-p1.y * 2f / 3f, p1.y * 2f / 3f);
            Vector3 offset2Default = p1 + direct * distance * 4f / 5f;
            offset2Default.y = p1.y + UnityEngine.Random.Range(-p1.y * 1f / 3f, p1.y * 1f / 3f);
            return (offset1Default, offset2Default);
        }
        
        
        /// <summary>
        /// Holds pending bonus-volley sequences. Completed ones are pruned when a new volley is
        /// added, and all are killed in Shutdown.
        /// </summary>
        protected System.Collections.Generic.List<Sequence> bonusProjectileSequence = new System.Collections.Generic.List<Sequence>();

        
        /// <summary>
        /// Order: base shutdown, then behavior shutdown, then kill any in-progress attack, then
        /// destroy the visual, then kill the bonus volleys and release the anchor.
        /// </summary>
        public override void Shutdown() {
            base.Shutdown();

            if (rangedBehavior != null)
            {
                rangedBehavior.Shutdown();
            }
            
            // Kills an in-flight attack without running its completion, so the anchor release and
            // EndAction are done by hand here.
            if (_isInAction && sequence != null) {
                sequence.Kill(false);
                ReleaseHandles();
                EndAction();
            }
            
            if (weaponTransform != null) {
                // After this, weaponTransform is null, so RangedWeaponController and
                // GetSpawnPosition fall back to their null results.
                Destroy(weaponTransform.gameObject);
                weaponTransform = null;
            }
            
            // Bonus volleys still pending are killed, so no projectiles spawn after shutdown.
            for (var i = 0; i < bonusProjectileSequence.Count; i++)
            {
                bonusProjectileSequence[i].Kill();
            }
            bonusProjectileSequence.Clear();
            
            ReleaseHandles();
        }

        #region Unholster

        /// <summary>
        /// Non-null only between the hook calls around an on-hit bonus spawn. Its presence makes
        /// LastConfigAttackComponent mark that projectile so it cannot start more on-hit spawns.
        /// </summary>
        protected Entity entityDiscardProcOnHit = Entity.Null;
        /// <summary>
        /// Starts true. Only Unholster changes it, so OnUpdate's live aim runs only after the first
        /// unholster.
        /// </summary>
        private bool _isHolstered = true;
        public override bool IsUnHolsterRequired()
        {
            return requireUnHolster;
        }

        /// <summary>
        /// Takes and mounts a persistent anchor, shows and scales the weapon, and blends it in over
        /// weaponAppearSpeed. The first attack fires when the blend completes.
        /// </summary>
        public void Unholster(bool autoActivation,  Target target)
        { 
            _isHolstered = false;
            // The persistent anchor taken here is kept across attacks. The attack's end callback
            // releases it only when unholstering is not required.
            _anchorHandle = _anchorProvider.GetPersistentAnchor(this);
            _anchorProvider.Mount(_anchorHandle.Value, weaponTransform);
            target.position.y = attackYPosition;
            _targetAttackPosition = target.position;
            UpdateFollow(true);
            SetWeaponActive(true);
            
            // The item action begin is reported to the stat provider before the blend starts.
            _statProvider.ItemActionBegin(_instancedItem);
            var mountingSlot = _statProvider.GetMountingSlot(_instancedItem);
            if (weaponTransform.parent == null)
            {
                weaponTransform.localScale = Vector3.one * weaponShotType.weaponScale;
            }
            else
            {
                // The same uniform-scale correction as in WeaponAttackShot keeps the world size at
                // weaponScale.
                weaponTransform.localScale = Vector3.one * weaponShotType.weaponScale / weaponTransform.parent.lossyScale.x;
            }
            var blender = new ItemTransformBlend(weaponTransform, mountingSlot);
            blender.UpdateTarget = true;
            blender.Rebuild();
            blender.ApplyWeight(1f);

            var seq = DOTween.Sequence();
            sequence = seq;

            seq.Append(DOTween.To(() => 1f,
                x =>
                {
                    UpdateFollow(true);
                    blender.ApplyWeight(x);
                }, 0.0f, weaponShotType.weaponAppearSpeed)
                .SetEase(weaponShotType.weaponAppearEase));
            
            // The first attack fires once the mount blend finishes, at the target found when
            // activating.
            seq.OnComplete(() =>
            {
                ActivateInner(false, target);
            });
        }

        public void Holster()
        {
            
        }
        #endregion

    }
}
