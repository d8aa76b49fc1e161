/*
 * Runs a melee weapon item. At start it spawns a weapon instance from a prefab and gets an ECS
 * attack entity for it, either by converting the hierarchy directly or through a
 * MeleeWeaponController. On each Activate it finds a target in range and builds a DOTween sequence
 * that plays a slash along a sampled curve, or a thrust or punch that moves in a straight line.
 * During the sequence's attack phase the attack entity is enabled and carries an AttackComponent
 * filled from the stat provider; the last callback hides everything again and calls EndAction. An
 * optional MeleeWeaponBehavior can replace many of these steps, each one gated by
 * IsBehaviorDefined. Start has to run before Activate, because it creates the entity manager, the
 * instance and the entity that every attack uses.
 */
using System.Collections.Generic;
using DG.Tweening;
using Dreamteck.Splines;
using MagicaCloth;
using MoreMountains.Feedbacks;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Quaternion = UnityEngine.Quaternion;
using Random = UnityEngine.Random;
using static RGUtility;

namespace NORDEVEX
{
    /// <summary>
    /// Almost every hook below first checks attackBehavior for null and then calls
    /// IsBehaviorDefined with an AttackBehaviorID, so a behavior replaces a step only when it
    /// declares that ID; otherwise the built-in code path runs.
    /// </summary>
    public class StandardMeleeWeapon : ItemPlayerBase
    {
        /// <summary>
        /// Supplied through VContainer injection. It is used only in CreateWeaponInstance to turn
        /// thrustCastingEntityPrefab into an entity, so it has to be injected before Start runs
        /// whenever that prefab is assigned.
        /// </summary>
        [Inject] private IEntityPropProvider _entityPropProvider;

        /// <summary>
        /// Chosen once at Start to pick between CreateWeaponControllerInstance and
        /// CreateWeaponInstance; later it also decides which ItemTransformBlend constructor is used
        /// and whether visibility is handed to the controller.
        /// </summary>
        [SerializeField] private bool useWeaponController;

        /// <summary>
        /// Read by Activate on every call. ThrustSlashAlternative switches between thrust and slash
        /// by the parity of attackCount.
        /// </summary>
        [SerializeField] protected AttackPattern attackPattern;
        /// <summary>
        /// Read by DetermineMirrorState once at the start of each slash.
        /// </summary>
        [SerializeField] protected SlashMirrorMode mirrorMode = SlashMirrorMode.None;

        /// <summary>
        /// A roll in degrees about the forward axis, multiplied after LookRotation so the weapon
        /// mesh lines up with its direction of travel. A behavior that defines CustomOffsetRotation
        /// replaces it.
        /// </summary>
        [SerializeField] protected float rotationWeaponAxisZ = 90f;

        /// <summary>
        /// An Euler offset multiplied onto the slash rotation before _xTrans is built, so it tilts
        /// the whole curve frame and, through rotTrailTemp, the trail as well. SetOffsetRotMatrix
        /// can change it at runtime.
        /// </summary>
        [SerializeField] protected Vector3 offsetRotMatrix = Vector3.zero;
        [SerializeField] protected Vector3 offsetPosTrail = Vector3.zero;
        [SerializeField] protected Vector3 offsetRotTrail = Vector3.zero;
        /// <summary>
        /// Chooses the frame in which offsetRotTrail is applied; see SetOffsetTrailRotation.
        /// </summary>
        [SerializeField] protected Space rotTrailSpace = Space.Self;
        [SerializeField] protected Vector3 offsetRotThrustTrail = Vector3.zero;

        [SerializeField] protected GameObject protoPrefab;

        /// <summary>
        /// Moves each sampled weapon position along the weapon's own forward axis by this distance
        /// while it follows the slash curve.
        /// </summary>
        [SerializeField] protected float distanceCurveAnchor = 0f;
        [SerializeField] protected float scaleTrailInfo;
        /// <summary>
        /// Overwritten from the stat provider at the start of every Activate, so the serialized
        /// value only matters before the first activation.
        /// </summary>
        [SerializeField] protected float protoAttackRange;


        [SerializeField] protected bool useCustomImpactType;
        [SerializeField] protected ImpactType customImpactType;
        /// <summary>
        /// Only its tween profile is used here, as the timing for thrusts and punches; slashes use
        /// slashTimingProfile.
        /// </summary>
        [SerializeField] protected AttackTimingProfile timingProfile;

        [SerializeField] protected bool customSlashAttack;
        [SerializeField] protected MeleeWeaponBehavior attackBehavior;

        [SerializeField] protected TargetingConfiguration targetingConfiguration;
        /// <summary>
        /// The source list for attack triggers. Slashes copy it into _activeTriggers each time;
        /// thrusts read it directly to find an AttackStart trigger.
        /// </summary>
        [SerializeField] protected List<AttackTrigger> triggers;

        /// <summary>
        /// When true, BaseThrustAttack replaces the anchor's height with overrideAnchorPosY before
        /// it computes the thrust path.
        /// </summary>
        [SerializeField] protected bool useOverrideAnchorPosY;

        [SerializeField] protected GameObject thrustCastingEntityPrefab;

        [Header("Prototype Thrust Timing")]
        [SerializeField] protected Vector3 initAnchoredPosition = new Vector3(0.5f, 2.0f, 0.25f);
        [SerializeField] protected float attackYPosition = 1.5f;
        [SerializeField] protected float overrideAnchorPosY = 1.5f;
        /// <summary>
        /// A fraction of the weapon range that sets the shortest thrust. With range 4 and 0.8, a
        /// target 2 units away is pushed out to 3.2 units along the same direction.
        /// </summary>
        [SerializeField] protected float thrustMinRangePercent = .8f;
        /// <summary>
        /// When true, the thrust's attack phase always lasts profile.attackSpeed seconds. When
        /// false, attackSpeed is treated as units per second and the duration is distance divided
        /// by it.
        /// </summary>
        [SerializeField] protected bool isThrustAttackSpeedFixTime = true;

        [Header("Prototype Slash Curve")]
        [SerializeField] protected CurveConfiguration curveConfiguration;
        /// <summary>
        /// When true, each curve sample during the anticipate phase adds the hero's displacement
        /// since the slash began, so the swing moves along with the hero.
        /// </summary>
        [SerializeField] protected bool slashFollowHero = false;
        [SerializeField] protected VectorStream3 slashCurve;
        [SerializeField] protected VectorStream3 slashLookAtCurve;
        [SerializeField] protected TimingProfile slashTimingProfile;


        public TimingProfile SlashTimingProfile => slashTimingProfile;

        /// <summary>
        /// Captured from the freshly spawned instance and restored before each attack, because the
        /// ScaleDissolve disappear step tweens the scale down to zero.
        /// </summary>
        protected Vector3 _defaultScale;
        /// <summary>
        /// Created in Start and disposed in OnDestroy; it is passed to the hierarchy conversion in
        /// CreateWeaponInstance.
        /// </summary>
        protected BlobAssetStore _blobAssetStore;
        protected EntityManager entityManager;
        /// <summary>
        /// The main hitbox entity. It is disabled between attacks and is only enabled at the start
        /// of an attack phase by TurnOnCastingEntity.
        /// </summary>
        protected Entity _attackEntity;
        protected Transform _attackTransform;
        /// <summary>
        /// Template entity converted from thrustCastingEntityPrefab. SpawnAlternateCastingEntity
        /// instantiates copies of it; it stays default when no prefab is set.
        /// </summary>
        protected Entity _alternateAttackEntity;
        private BoxColliderDynamic _boxColliderDynamic;

        protected MeleeWeaponController _weaponController;

        public Transform AttackTransform
        {
            get => _attackTransform;
            set => _attackTransform = value;
        }

        public Entity AttackEntity => _attackEntity;

        protected Material _weaponMaterial;
        public Material WeaponMaterial => _weaponMaterial;

        /// <summary>
        /// The sequence currently playing. The final callback of each attack sets it back to null,
        /// and Shutdown kills it if an action is still running.
        /// </summary>
        protected Sequence _sequence;
        /// <summary>
        /// _followOrigin holds Origin at the moment an attack starts; _followTranslation is Origin
        /// minus that value, the hero's displacement, and is added to weapon and trail positions.
        /// </summary>
        protected Vector3 _followOrigin;
        protected Vector3 _followTranslation;
        public Vector3 FollowTranslation => _followTranslation;

        /// <summary>
        /// World matrix of the most recent slash frame. It maps curve-space samples to world
        /// positions and is exposed through XTrans.
        /// </summary>
        protected Matrix4x4 _xTrans;
        public Matrix4x4 XTrans => _xTrans;

        /// <summary>
        /// The mirror state of the last slash. Alternative mode flips it each time, and Start
        /// randomizes it so the first side is not fixed.
        /// </summary>
        protected bool _currentMirrorState;

        private List<Transform> managedTransforms = new List<Transform>();
        public AttackPattern AttackPattern => attackPattern;

        /// <summary>
        /// Frames-per-second estimate refreshed from Time.smoothDeltaTime on each thrust that has
        /// an alternate hitbox prefab; it falls back to 60 when the delta is zero.
        /// </summary>
        private float _fps = 60f;
        protected bool _followHero = true;

        /// <summary>
        /// A copy of triggers made for each slash. Entries are removed as they fire, so each
        /// trigger fires at most once per slash.
        /// </summary>
        protected readonly List<AttackTrigger> _activeTriggers = new List<AttackTrigger>();
        /// <summary>
        /// The trail pattern used for slashes. SetSlashCurve replaces it.
        /// </summary>
        protected TrailPattern _currrentTrail = TrailPattern.Slash;

        /// <summary>
        /// Shader property ID. The weapon's value is set to 0 when it is revealed and tweened to 1
        /// by the Dissolve disappear step.
        /// </summary>
        protected static int DissolveIntensityID = Shader.PropertyToID("_DissolveIntensity");
        /// <summary>
        /// Returns the same duration SlashAttack uses for the reveal blend: appearFadeSpeed when
        /// the profile has an appear fade time, otherwise anticipateSpeed.
        /// </summary>
        public float FadeSpeed
        {
            get
            {
                if (!slashTimingProfile.hasAppearFadeTime)
                {
                    return slashTimingProfile.anticipateSpeed;
                }

                return slashTimingProfile.appearFadeSpeed;
            }
        }

        /// <summary>
        /// Subclasses can return false so that SlashAttack and BaseThrustAttack do not write the
        /// AttackComponent onto _attackEntity.
        /// </summary>
        protected virtual bool IsSetAttackComponent => true;

        /// <summary>
        /// None gives false, Random gives a 50% chance, and Alternative negates the previous state,
        /// which the caller stores back. Starting from false this yields true, false, true on
        /// successive slashes. Any other enum value falls through to false.
        /// </summary>
        protected bool DetermineMirrorState()
        {
            switch (mirrorMode)
            {
                case SlashMirrorMode.None:
                    return false;

                case SlashMirrorMode.Alternative:
                    return !_currentMirrorState;

                case SlashMirrorMode.Random:
                    return Chancef(.5f);
            }

            return false;
        }

        /// <summary>
        /// A behavior's CustomCooldown replaces the base cooldown. The result also sets how long
        /// the proximity spot lasts in Activate and is the budget used to compute each sequence's
        /// timeScale.
        /// </summary>
        protected override float GetCooldown()
        {
            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomCooldown))
                {
                    return attackBehavior.CustomCooldown();
                }
            }

            return base.GetCooldown();
        }

        /// <summary>
        /// Same override pattern as GetCooldown: a behavior that defines CustomActionTimerScale
        /// supplies the value; otherwise the base result is used.
        /// </summary>
        protected override float GetActionTimerScale()
        {
            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomActionTimerScale))
                {
                    return attackBehavior.CustomActionTimerScale();
                }
            }

            return base.GetActionTimerScale();
        }

        /// <summary>
        /// The order matters. entityManager must be set before the instance is created, because
        /// TurnOffEntities uses it, and a MeleeWeaponBehavior on the same GameObject is looked up
        /// first, because instance creation already queries it. Setup is called last so the
        /// behavior sees a weapon that is fully built.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            _blobAssetStore = new BlobAssetStore();
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            AnchoredPosition = initAnchoredPosition;

            if (attackBehavior == null)
            {
                var attackBehaviorcomp = GetComponent<MeleeWeaponBehavior>();
                if (attackBehaviorcomp)
                    attackBehavior = attackBehaviorcomp;
            }

            if (useWeaponController == true)
            {
                CreateWeaponControllerInstance();
            }
            else
            {
                CreateWeaponInstance();
            }

            if (attackBehavior != null)
                attackBehavior.Setup(this);

            if (mirrorMode == SlashMirrorMode.Alternative)
            {
                // Randomizes the starting state only for Alternative mode; the first slash then
                // uses the negation of this value.
                _currentMirrorState = Random.Range(0f, 1f) < .5f;
            }
        }

        /// <summary>
        /// Disposes the store created in Start, so this depends on Start having run on this object.
        /// </summary>
        protected virtual void OnDestroy()
        {
            _blobAssetStore.Dispose();
        }

        /// <summary>
        /// Proc points reach the behavior only when it defines ProcOnHit; in every other case they
        /// are ignored here.
        /// </summary>
        public override void HandleProc(ProcPoint procPoint)
        {
            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.ProcOnHit))
                {
                    attackBehavior.ProcOnHit(procPoint);
                }
            }
        }

        /// <summary>
        /// Keeps the weapon instance at AnchoredPosition whenever the base reports a change. Before
        /// an instance exists, _attackTransform is null and nothing happens.
        /// </summary>
        protected override void OnAnchoredPositionUpdated()
        {
            if (_attackTransform)
                _attackTransform.localPosition = AnchoredPosition;
        }

        /// <summary>
        /// In controller mode the controller creates the material and the attack entity. Both the
        /// entity and the visuals are switched off at once, and the material is handed to
        /// DestroyLater.
        /// </summary>
        private void CreateWeaponControllerInstance()
        {
            var instance = Instantiate(protoPrefab);
            _defaultScale = instance.transform.localScale;
            _weaponController = instance.GetComponent<MeleeWeaponController>();
            _weaponController.SetUp(this);

            _weaponMaterial = _weaponController.CreateWeaponMaterial();
            _attackTransform = instance.transform;
            _attackEntity = _weaponController.CreateAttackEntity();
            TurnOffEntities(true, true);
            ConfigureTrails(_attackTransform.gameObject);
            ConfigureMaterial(_weaponMaterial);
            DestroyLater(_weaponMaterial);
        }

        /// <summary>
        /// Spawns the prefab and converts its hierarchy into _attackEntity. The renderer found is
        /// kept disabled during conversion and switched back on right after, and its material is
        /// saved for dissolve control.
        /// </summary>
        protected virtual void CreateWeaponInstance()
        {
            var instance = Instantiate(protoPrefab);
            _defaultScale = instance.transform.localScale;

            Renderer renderer;

            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.GetCustomRenderer))
                {
                    // A behavior may provide the renderer, and that renderer does not have to sit
                    // under the spawned instance.
                    renderer = attackBehavior.GetCustomRenderer();
                }
                else
                {
                    renderer = instance.GetComponentInChildren<MeshRenderer>();
                }
            }
            else
            {
                renderer = instance.GetComponentInChildren<MeshRenderer>();
            }

            if (renderer)
            {
                // Reading Renderer.material gives this renderer its own material instance; that
                // instance is what DestroyLater receives below.
                _weaponMaterial = renderer.material;
                renderer.enabled = false;
            }

            var settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);
            _attackEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(instance, settings);
            _attackTransform = instance.transform;
            // AnchoredPosition is turned into a world point through ContainerTransform and then
            // assigned as the instance's localPosition.
            _attackTransform.localPosition = ContainerTransform.TransformPoint(AnchoredPosition);

            if (thrustCastingEntityPrefab != null)
            {
                // Only set up when a thrust hitbox prefab exists; without it, BaseThrustAttack
                // never selects the alternate hitbox.
                _alternateAttackEntity = _entityPropProvider.ConvertEntity(thrustCastingEntityPrefab);

                _boxColliderDynamic = new BoxColliderDynamic();
                // Reads the default box geometry of the template with a size of 1;
                // SpawnAlternateCastingEntity later stretches one dimension of it.
                _boxColliderDynamic.GetDefaultBoxGeometry(entityManager, _alternateAttackEntity, 1f);
            }

            if (renderer)
            {
                renderer.enabled = true;
            }

            TurnOffEntities(true, true);
            ConfigureTrails(_attackTransform.gameObject);

            if (renderer)
            {
                ConfigureMaterial(_weaponMaterial);
                DestroyLater(_weaponMaterial);
            }
        }

        /// <summary>
        /// When the behavior defines CustomTurnOffAttackEntity it handles everything and both flags
        /// are ignored. Otherwise the flags separately disable the hitbox entity and hide the
        /// visuals; a controller that handles visibility gets the call and the GameObject stays
        /// active.
        /// </summary>
        protected virtual void TurnOffEntities(bool turnOffGameObject, bool turnOffCastingEntity)
        {
            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomTurnOffAttackEntity))
                {
                    attackBehavior.CustomTurnOffAttackEntity(ref entityManager, _attackEntity);
                    return;
                }
            }

            if (turnOffCastingEntity)
            {
                entityManager.SetEnabled(_attackEntity, false);
            }

            if (turnOffGameObject)
            {
                if (useWeaponController == true)
                {
                    if (_weaponController.HandleWeaponVisiblity == true)
                    {
                        _weaponController.SetWeaponVisibility(turnOffGameObject);
                        return;
                    }
                }

                _attackTransform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Enables the hitbox and copies the visual weapon's current world position and rotation
        /// onto it, so the hitbox starts where the weapon appears.
        /// </summary>
        protected virtual void TurnOnCastingEntity()
        {
            entityManager.SetEnabled(_attackEntity, true);
            entityManager.SetComponentData(_attackEntity,
                new Translation { Value = _attackTransform.position });
            entityManager.SetComponentData(_attackEntity,
                new Rotation { Value = _attackTransform.rotation });
        }

        /// <summary>
        /// Instantiates a short-lived copy of the thrust hitbox template on the ground at the
        /// source, facing the target, and stretches its Large dimension to the source-to-target
        /// distance. Example: source (0,0,0) and target (3,0,4) give direction (0.6,0,0.8) and a
        /// length of 5. The copy carries the attack's AttackComponent and a 0.15 second lifetime
        /// with keepAlive false.
        /// </summary>
        protected virtual void SpawnAlternateCastingEntity(Vector3 sourcePosition, Vector3 targetPosition, AttackComponent atkComp)
        {
            var direction = (targetPosition - sourcePosition).ToPinnedY();
            var direction_n = direction.normalized;
            var altEntity = entityManager.Instantiate(_alternateAttackEntity);

            sourcePosition.y = 0f;
            targetPosition.y = 0f;

            var targetDist = Vector3.Distance(sourcePosition, targetPosition) / 1f;

            entityManager.SetComponentData(altEntity,
                new Translation { Value = sourcePosition });
            entityManager.SetComponentData(altEntity,
                new Rotation { Value = quaternion.LookRotation(direction_n, math.up()) });

            // The template geometry is read at size 1, so a distance within 0.01 of 1 keeps it
            // unchanged.
            if (Mathf.Abs(targetDist - 1f) > .01f)
            {
                _boxColliderDynamic.ChangeOneDimensionEntityCollider(entityManager, altEntity, BoxColliderDynamic.Dimension.Large, targetDist);
            }

            entityManager.SetComponentData(altEntity, atkComp);

            entityManager.SetComponentData(altEntity,
                    new LifeTimeComponent
                    {
                        lifetime = 0.15f,
                        totalLifetime = 0.15f,
                        keepAlive = false
                    });
        }

        /// <summary>
        /// Kill(false) stops the sequence without completing it, so its final callback never runs;
        /// EndAction is therefore called here directly. The entity and the GameObject are destroyed
        /// after that, and the behavior's own Shutdown comes last.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();
            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.PreShutdown))
                {
                    attackBehavior.PreShutdown();
                }
            }

            if (_isInAction && _sequence != null)
            {
                _sequence.Kill(false);
                EndAction();
            }

            entityManager.DestroyEntity(_attackEntity);
            Destroy(_attackTransform.gameObject);

            if (attackBehavior)
                attackBehavior.Shutdown();
        }

        /// <summary>
        /// Damage, force, crit chance and crit modifier start at zero; the slash and thrust paths
        /// fill them from the stat provider after calling this. Proc data is added only when
        /// hasProcEffect or ForceProcEffect is set.
        /// </summary>
        public override AttackComponent CreateAttackComponent()
        {
            var baseStats = new AttackComponent
            {
                weapon = _instancedItem.ItemData.ItemID,
                itemInstanceID = _instancedItem.InstanceID,
                damage = 0f,
                force = 0f,
                forceOrigin = float3.zero,
                impactType = useCustomImpactType ? customImpactType : ImpactType.Slash,
                shakeType = shakeType,
                alwayPassthrough = true,
                passthroughCount = 0,
                critChance = 0f,
                critModifier = 0f,
                multihit = false,
                stampReset = true,
                isHit = false,
                manually = true,
                lifesteal = _statProvider.GetWeaponLifeStealChance(_weaponData, _instancedItem.Rarity, _instancedItem),
                chanceGiveItemOnHit = GetChanceGiveItemOnHit(),
                procData2 = GetAdditionProcData(),
                killTrack = KillTrack,
                extraLifeStealOnKill = GetExtraLifeStealEnemiesDead(),
                superCritChance = _statProvider.GetWeaponSuperCritChance(_weaponData, _instancedItem.Rarity, _instancedItem),
                superCritModifier = _statProvider.GetWeaponSuperCritModifier(_weaponData, _instancedItem.Rarity, _instancedItem),
            };

            if (hasProcEffect || ForceProcEffect)
                ConfigureProcData(ref baseStats);

            return baseStats;
        }

        public override bool Activate()
        {
            // The range is fetched again on every activation, so stat changes take effect on the
            // next attack; a behavior may then adjust it.
            protoAttackRange = _statProvider.GetWeaponRange(_weaponData, _instancedItem.Rarity, _instancedItem);

            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomWeaponRange))
                {
                    protoAttackRange = attackBehavior.CustomWeaponRange(protoAttackRange);
                }
            }

            // With no target in range, no attack starts and false is returned. With a target, true
            // is returned even if attackPattern matches none of the branches below.
            var target = _targetFinder.FindInitialTarget(currentPrioritySpotPriority, 0, protoAttackRange);
            if (target.HasValue)
            {
                var targetPos = target.Value.position;
                var targetEntity = target.Value.entity;
                // Registers the target spot for the length of the cooldown.
                _proximityProvider.AddProximitySpot(targetPos, 1f, 0, GetCooldown());

                if (attackPattern == AttackPattern.Slash)
                {
                    SlashAttack(targetPos, targetEntity);
                }
                else if (attackPattern == AttackPattern.Thrust)
                {
                    ThrustAttack(targetPos, protoAttackRange);
                }
                else if (attackPattern == AttackPattern.Punch)
                {
                    PunchAttack(targetPos, protoAttackRange);
                }else if (attackPattern == AttackPattern.ThrustSlashAlternative)
                {
                    // attackCount values 0, 2, 4 thrust and 1, 3, 5 slash.
                    if (attackCount % 2 == 0)
                    {
                        ThrustAttack(targetPos, protoAttackRange);
                    }
                    else
                    {
                        SlashAttack(targetPos, targetEntity);
                    }
                }
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Places the weapon at the source and puts the anticipation point behind it, opposite the
        /// attack direction. Example: source (0,1,0), attack (4,1,0) and anticipateDistance 0.5
        /// give anticipatePos (-0.5,1,0). Punches also force that point to attackYPosition. The
        /// scale is restored and the dissolve is set to 1 before the caller reveals the weapon.
        /// </summary>
        protected void ThrustAttackPreparation(Vector3 sourcePos, Vector3 attackPos, out Vector3 anticipatePos)
        {
            _attackTransform.transform.position = sourcePos;
            var vector = (attackPos - sourcePos).normalized;
            anticipatePos = sourcePos - vector * timingProfile.tween.anticipateDistance;

            if (attackPattern == AttackPattern.Punch)
            {
                anticipatePos = new Vector3(anticipatePos.x, attackYPosition, anticipatePos.z);
            }

            var offsetWeaponRotation = UnityEngine.Quaternion.Euler(0, 0, rotationWeaponAxisZ);

            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomOffsetRotation))
                {
                    offsetWeaponRotation = attackBehavior.CustomOffsetRotation(rotationWeaponAxisZ);
                }
            }

            _attackTransform.transform.rotation = Quaternion.LookRotation(vector, Vector3.up) * offsetWeaponRotation;

            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomDefaultScale))
                {
                    attackBehavior.CustomDefaultScale(_defaultScale);
                }
                else
                {
                    _attackTransform.localScale = _defaultScale;
                }
            }
            else
            {
                _attackTransform.localScale = _defaultScale;
            }

            _attackTransform.gameObject.SetActive(true);

            if (_weaponMaterial)
            {
                _weaponMaterial.SetFloat(DissolveIntensityID, 1f);
            }
        }

        #region SlashAttack


        /// <summary>
        /// Draws the current attack point in the editor only while an action is running.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (_isInAction)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawSphere(_attackPosGizmo, 0.15f);
                Gizmos.DrawWireSphere(_attackPosGizmo, 0.25f);
            }
        }

        /// <summary>
        /// Builds and starts one slash. It sets up a world frame (xTrans) from the direction to the
        /// target, an optional mirror and a random roll, then appends these phases: anticipate
        /// (curve motion plus reveal blend), attack callback, attack motion, finish callback,
        /// disappear, and cleanup. position is the target point; attackEntity is passed to the
        /// behavior for tracking.
        /// </summary>
        protected virtual void SlashAttack(Vector3 position, Entity attackEntity = default)
        {
            // Refills the per-slash trigger list so triggers consumed by the last slash can fire
            // again.
            _activeTriggers.Clear();
            _activeTriggers.AddRange(triggers);

            
            if (attackBehavior != null)
            {
                attackBehavior.OnBeginAttack();
            }


            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.SetTrackingEntity))
                {
                    attackBehavior.SetTrackingEntity(attackEntity);
                }
            }
            
            // Horizontal unit direction from the hero to the target; a subclass may replace it
            // through CustomSlashDirection.
            Vector3 dir = (position.ToPinnedY() - Origin.ToPinnedY()).normalized;
            
            dir = CustomSlashDirection(dir);
            
            // The target height is forced to attackYPosition first; after that a behavior or Y
            // pinning may still replace it.
            position.y = attackYPosition;
            var attackPos = position;

            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.HandlePositionAttack))
                {
                    attackPos = attackBehavior.HandlePositionAttack(attackPos);
                }
            }
            
            if(targetingConfiguration.enableYPinning)
                attackPos.y = targetingConfiguration.pinYPosition;

            var mirrorState = DetermineMirrorState();
            _currentMirrorState = mirrorState;

            _attackPosGizmo = attackPos;
            // Records where the hero is now, so follow offsets measure the movement that happens
            // during this slash.
            _followOrigin = Origin;
            _followTranslation = Vector3.zero;

            if (useWeaponController == true)
            {
                _weaponController.ResetState();
            }

            BeginAction();

            // Pulls the attack point back toward the hero by handleAdjustmentDistance.
            attackPos += -dir * curveConfiguration.handleAdjustmentDistance;

            // A random roll about the slash axis, negated when mirrored. A range of (-10, 10)
            // might give 7, which becomes -7 when mirrored.
            var rotDelta = Random.Range(curveConfiguration.rotationRandomRange.x, curveConfiguration.rotationRandomRange.y);
            if (mirrorState)
                rotDelta *= -1f;

            var qRotMat = Quaternion.Euler(0f, 0f, rotDelta);
            // Mirroring adds a 180 degree roll about the forward axis, which flips the curve to
            // the other side.
            var mirrorEuler = Quaternion.Euler(0f, 0f, 180f);
            var mirrorRot = mirrorState ? mirrorEuler * qRotMat : qRotMat;

            // A temporary frame without roll, used only to measure how far the curve's anchor
            // sample lies horizontally from the attack point.
            var transM =
                Matrix4x4.TRS(attackPos + curveConfiguration.pivotTranslation, Quaternion.LookRotation(dir),
                    Vector3.one);
            float3 point = slashCurve.Sample(curveConfiguration.anchorValue);

            var distancePoint = Vector3.Distance(transM.MultiplyPoint3x4(point).ToPinnedY(), attackPos.ToPinnedY());
            // Moves the attack point further toward the hero by that horizontal distance. An
            // anchor sample 1.2 units away moves attackPos 1.2 units back along dir.
            attackPos += -dir * distancePoint;

            Quaternion quaternion;

            var slashRot = Quaternion.LookRotation(dir) * mirrorRot;
            
            slashRot = slashRot * Quaternion.Euler(offsetRotMatrix);

            quaternion = Quaternion.Euler(offsetRotTrail);

            // The final curve frame: translation, then the slash rotation with mirror, roll and
            // offsetRotMatrix applied. It is also stored in _xTrans for XTrans.
            var xTrans = _xTrans = Matrix4x4.TRS(attackPos + curveConfiguration.pivotTranslation, slashRot, Vector3.one);

            
            // The starting pose at anticipateStart. The weapon points from the look-at sample
            // toward the curve sample, and the axis roll is applied after.
            var animated = slashCurve.Sample(slashTimingProfile.anticipateStart);
            var looked = slashLookAtCurve.Sample(slashTimingProfile.anticipateStart);
            var animatedPos = xTrans.MultiplyPoint3x4(animated);
            var lookedPos = xTrans.MultiplyPoint3x4(looked);

            var lookedRot = Quaternion.Euler(0, 0, rotationWeaponAxisZ);

            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomOffsetRotation))
                {
                    lookedRot = attackBehavior.CustomOffsetRotation(rotationWeaponAxisZ);
                }
            }
            
            var dir1 = (animatedPos - lookedPos);

            var rotAnticipate = Quaternion.LookRotation(dir1) * lookedRot;

            var rotTrailTemp = slashRot;
            
            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomOffsetTrailRotation))
                {
                    var rotTrailCaptured = rotTrailTemp;
                    // The behavior gets the current rotation and a delegate that computes the
                    // default offset, so it can use the default, wrap it or replace it.
                    rotTrailTemp = attackBehavior.CustomOffsetTrailRotation(rotTrailTemp, () =>
                    {
                        return SetOffsetTrailRotation(rotTrailCaptured, quaternion, slashRot);
                    });
                }
                else
                {
                    rotTrailTemp = SetOffsetTrailRotation(rotTrailTemp, quaternion, slashRot);
                }
            }
            else
            {
                rotTrailTemp = SetOffsetTrailRotation(rotTrailTemp, quaternion, slashRot);
            }

            // The trail position is shifted again by _followTranslation when the attack phase
            // begins.
            _trailInfo = new WeaponTrailInfo
            {
                position = attackPos + offsetPosTrail,
                direction = dir,
                rotation = rotTrailTemp,
                pattern = _currrentTrail
            };

            // The anticipation pose is set before the object is activated, so it never shows a
            // frame at a stale pose.
            _attackTransform.position = animatedPos;
            _attackTransform.rotation = rotAnticipate;

            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomDefaultScale))
                {
                    attackBehavior.CustomDefaultScale(_defaultScale);
                }
                else
                {
                    _attackTransform.localScale = _defaultScale;
                }
            }
            else
            {
                _attackTransform.localScale = _defaultScale;
            }

            _attackTransform.gameObject.SetActive(true);

            if (_weaponMaterial)
            {
                _weaponMaterial.SetFloat(DissolveIntensityID, 1f);
            }

            var atkComp = CreateAttackComponent();
            atkComp.damage = _statProvider.GetWeaponDamage(_weaponData, _instancedItem.Rarity, _instancedItem);
            atkComp.force = _statProvider.GetWeaponKnockback(_weaponData, _instancedItem.Rarity);
            atkComp.forceOrigin = Origin;
            atkComp.critChance = _statProvider.GetWeaponCritChance(_weaponData, _instancedItem.Rarity, _instancedItem);
            atkComp.critModifier = _statProvider.GetWeaponCritModifier(_weaponData, _instancedItem.Rarity, _instancedItem);

            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.PostProcessAttackComponent))
                {
                    attackBehavior.PostProcessAttackComponent(ref atkComp);
                }
            }

            // The component is written now, but the entity stays disabled until the attack
            // callback turns it on.
            if (IsSetAttackComponent)
            {
                entityManager.SetComponentData(_attackEntity, atkComp);
            }

            // The blender moves between the mounting slot pose and the weapon transform. Its
            // weight starts at 1, is tweened to 0 alongside the anticipate phase, and in BlendBack
            // mode returns to 1 during disappear.
            var mountingSlot = _mountingProvider.GetMountingSlot(_instancedItem);

            ItemTransformBlend blender;

            if (useWeaponController == true)
            {
                blender = new ItemTransformBlend(_weaponController, mountingSlot);
            }
            else
            {
                blender = new ItemTransformBlend(_attackTransform, mountingSlot);
            }

            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomBlender))
                {
                    attackBehavior.CustomBlender(blender);
                }
            }

            blender.UpdateTarget = true;
            blender.Rebuild();
            blender.ApplyWeight(1f);

            // Nominal length of the three phases. If it exceeds the cooldown, the whole sequence
            // is sped up to fit: a total of 0.9 with a cooldown of 0.6 gives a timeScale of 1.5.
            var totalTime = slashTimingProfile.anticipateSpeed + slashTimingProfile.attackSpeed +
                            slashTimingProfile.disappearSpeed;

            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomTimingDurationByAttackCount))
                {
                    totalTime = attackBehavior.CustomTimingDurationByAttackCount(totalTime);
                }
            }

            var cooldown = GetCooldown();

            var timeScale = totalTime <= cooldown ? 1f : totalTime / cooldown;

            var sequence = DOTween.Sequence();

            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.SetTrackingSequence))
                {
                    attackBehavior.SetTrackingSequence(sequence, totalTime);
                }
            }

            _sequence = sequence;
            _sequence.timeScale = timeScale;

            // Poses the weapon at curve parameter x. The up vector comes from the look-at curve
            // sampled 0.05 ahead; at x of 0.95 or more it samples 0.05 behind and reverses the
            // difference, so the sample stays inside 0..1 and the up vector keeps pointing the
            // same way. At x=0.97 it samples 0.92 and uses (prev - looked). The function reads the
            // slashCurve and slashLookAtCurve fields on each call.
            void UpdateWeaponOnCurve(float x)
            {
                if (attackBehavior != null)
                {
                    if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.UpdateWeaponTransOnCurve) &&
                        attackBehavior.UseProcBehavior())
                    {
                        attackBehavior.UpdateWeaponTransOnCurve(x, slashRot, ref _trailInfo);
                        return;
                    }
                }

                float3 animated = slashCurve.Sample(x);
                Vector3 animatedPos = xTrans.MultiplyPoint3x4(animated);

                float3 looked = slashLookAtCurve.Sample(x);
                Vector3 lookedPos = xTrans.MultiplyPoint3x4(looked);


                const float offsetTime = 0.05f;

                var offsetX = x >= 0.95f ? x - offsetTime : x + offsetTime;

                float3 prevLooked = slashLookAtCurve.Sample(offsetX);
                Vector3 prevLookedPos = xTrans.MultiplyPoint3x4(prevLooked);

                Vector3 upVector =
                    x >= 0.95f ? prevLookedPos - lookedPos : lookedPos - prevLookedPos;

                // The follow offset is refreshed only while the state is Start, so it stays fixed
                // once the attack phase begins.
                if (slashFollowHero && _attackState == AttackState.Start)
                {
                    _followTranslation = Origin - _followOrigin;
                }

                var offsetWeaponRotation = Quaternion.Euler(0, 0, rotationWeaponAxisZ);

                if (attackBehavior != null)
                {
                    if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomOffsetRotation))
                    {
                        offsetWeaponRotation = attackBehavior.CustomOffsetRotation(rotationWeaponAxisZ);
                    }
                }

                Quaternion rotAnticipate = Quaternion.LookRotation(animatedPos - lookedPos, upVector) * offsetWeaponRotation;

                // Curve position plus the hero's displacement, pushed along the weapon's forward
                // axis by distanceCurveAnchor.
                _attackTransform.position =
                    animatedPos + _followTranslation + rotAnticipate * Vector3.forward *
                    distanceCurveAnchor;
                _attackTransform.rotation = rotAnticipate;
                if (useWeaponController == true)
                {
                    if (_weaponController.UseAttackCurve == true)
                    {
                        _weaponController.UpdateWeaponTransformOnCurve(x, xTrans);
                    }
                }
            }

            // In Tween mode, the curve parameter tweens from anticipateStart down to 0 using the
            // anticipate ease. Otherwise the anticipate curve maps 0..1 onto the curve parameter.
            if (slashTimingProfile.anticipateMode == TimingProfile.TimingMode.Tween)
            {
                // OnStart is chained on the Sequence that Append returns, so it fires once when
                // the whole sequence starts. It receives the larger of the fade and anticipate
                // durations together with the current timeScale.
                sequence.Append(
                    DOTween.To(() => slashTimingProfile.anticipateStart, UpdateWeaponOnCurve,
                        0f, slashTimingProfile.anticipateSpeed)
                    .SetEase(slashTimingProfile.anticipateEase))
                    .OnStart(() =>
                    {
                        if (attackBehavior != null)
                        {
                            if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.OnStartAnticipate))
                            {
                                attackBehavior.OnStartAnticipate(
                                    Mathf.Max(slashTimingProfile.hasAppearFadeTime
                                        ? slashTimingProfile.appearFadeSpeed
                                        : slashTimingProfile.anticipateSpeed, slashTimingProfile.anticipateSpeed),
                                    _sequence.timeScale);
                            }
                        }
                    });
            }
            else
            {
                // Curve mode: t goes linearly from 0 to 1, and anticipateCurve turns it into the
                // curve parameter.
                sequence.Append(DOTween.To(() => 0f, t =>
                    {
                        UpdateWeaponOnCurve(slashTimingProfile.anticipateCurve.Evaluate(t));
                    }, 1f, slashTimingProfile.anticipateSpeed))
                    .OnStart(() =>
                    {
                        if (attackBehavior != null)
                        {
                            if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.OnStartAnticipate))
                            {
                                attackBehavior.OnStartAnticipate(
                                    Mathf.Max(slashTimingProfile.hasAppearFadeTime
                                        ? slashTimingProfile.appearFadeSpeed
                                        : slashTimingProfile.anticipateSpeed, slashTimingProfile.anticipateSpeed),
                                    _sequence.timeScale);
                            }
                        }
                    });
            }

            // reveal weapon entity

            var hideSpeed = slashTimingProfile.hasAppearFadeTime
                ? slashTimingProfile.appearFadeSpeed
                : slashTimingProfile.anticipateSpeed;

            if (_weaponMaterial)
            {
                // Overrides the value of 1 set just above, so the weapon shows up undissolved as
                // soon as the sequence begins.
                _weaponMaterial.SetFloat(DissolveIntensityID, 0f);
            }

            // Joined rather than appended, so the blend runs at the same time as the anticipate
            // motion.
            if (slashTimingProfile.blendMode == TimingProfile.TimingMode.Tween)
            {
                sequence.Join(blender.DoBlendWeight(1f, 0f, hideSpeed).SetEase(slashTimingProfile.anticipateEase));
            }
            else
            {
                sequence.Join(DOTween.To(() => 0f, t =>
                    {
                        var timeEvaluated = slashTimingProfile.blendCurve.Evaluate(t);
                        blender.ApplyWeight(timeEvaluated);
                    }, 1f, hideSpeed));
            }
            
            // Evaluated once while the sequence is built, not when the callback runs.
            bool useBehaviorCasting = attackBehavior != null && 
                                      attackBehavior.IsBehaviorDefined(AttackBehaviorID.UseAttackCompFromBehavior) &&
                                      attackBehavior.UseProcBehavior() && attackBehavior.UseAttackCompFromBehavior();

            // Start of the attack phase: moves the trail by the hero's displacement and enables
            // the hitbox at the weapon's pose. When the behavior supplies its own casting, the
            // hitbox is disabled again straight away, through the behavior's override if it
            // defines one.
            sequence.AppendCallback(() =>
            {
                BeginState(AttackState.Attack);
                _trailInfo.position += _followTranslation;
                TurnOnCastingEntity();
                if (useBehaviorCasting == true)
                {
                    TurnOffEntities(false, true);
                }

                ActivateTrails();

                if (attackBehavior != null)
                {
                    if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.PlayCustomAttackSound))
                    {
                        attackBehavior.PlayCustomAttackSound(_soundPlayer);
                    }
                    else
                    {
                        PlayAttackSFX();
                    }
                }
                else
                {
                    PlayAttackSFX();
                }
            });

            // A behavior can take over the attack motion completely by appending its own tweens to
            // the sequence passed by reference.
            if (attackBehavior != null && attackBehavior.UseProcBehavior() &&
                attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomAttackTrans))
            {
                attackBehavior.CustomAttackTrans(ref sequence, _attackTransform, slashRot,
                    UpdateAnimationCurveProgress, _trailInfo);
            }
            else
            {
                SetTrailScale(scaleTrailInfo);
                // attack weapon entity
                if (slashTimingProfile.attackMode == TimingProfile.TimingMode.Tween)
                {
                    sequence.Append(DOTween.To(() => 0f, UpdateWeaponOnCurve, 1f, slashTimingProfile.attackSpeed)
                        .SetEase(slashTimingProfile.attackEase));
                }
                else
                {
                    sequence.Append(DOTween.To(() => 0f, t =>
                        {
                            // The behavior gets three delegates (trigger, progress, pose) and
                            // decides their order; the default order is trigger, progress, pose.
                            if (attackBehavior != null &&
                                attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomOrderUpdateWeaponOnCurve))
                            {
                                attackBehavior.CustomOrderUpdateWeaponOnCurve(() =>
                                {
                                    DoAttackTrigger(t, position, dir, slashRot);
                                }, () =>
                                {
                                    UpdateAnimationCurveProgress(t);
                                }, () =>
                                {
                                    UpdateWeaponOnCurve(slashTimingProfile.attackCurve.Evaluate(t));
                                });
                                return;
                            }

                            DoAttackTrigger(t, position, dir, slashRot);
                            UpdateAnimationCurveProgress(t);
                            UpdateWeaponOnCurve(slashTimingProfile.attackCurve.Evaluate(t));
                        }, 1f, slashTimingProfile.attackSpeed));
                }
            }

            // Runs after the attack motion, whichever branch produced it.
            sequence.AppendCallback(() =>
            {
                StopTrails();
                BeginState(AttackState.Finish);
            });

            // DEACTIVATE ALL ENTITY COMPONENTS AFTER THIS
            if ((int) slashTimingProfile.disappearType == (int) TimingProfile.EffectType.Setup ||
                slashTimingProfile.disappearType == TimingProfile.EffectType.ScaleDissolve)
            {
                // scale out weapon entity
                sequence.Append(_attackTransform.DOScale(Vector3.zero, slashTimingProfile.disappearSpeed)
                    .SetEase(slashTimingProfile.disappearEase));
            }
            else if (slashTimingProfile.disappearType == TimingProfile.EffectType.Dissolve ||
                     (int) slashTimingProfile.disappearType == (int) TimingProfile.EffectType.Setup)
            {
                // dissolve out weapon entity
                if (_weaponMaterial)
                {
                    sequence.Append(
                        _weaponMaterial.DOFloat(1f, DissolveIntensityID, slashTimingProfile.disappearSpeed)
                            .SetEase(slashTimingProfile.disappearEase));
                }
            }
            else if (slashTimingProfile.disappearType == TimingProfile.EffectType.BlendBack)
            {
                // Tweens the blend weight back from 0 to 1. This OnStart is attached to the blend
                // tween itself, so it fires when the disappear phase begins.
                sequence.Append(blender.DoBlendWeight(0f, 1f, slashTimingProfile.disappearSpeed)
                    .SetEase(slashTimingProfile.disappearEase).OnStart(() =>
                    {
                        if (attackBehavior != null)
                        {
                            if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.OnStartBlendback))
                            {
                                attackBehavior.OnStartBlendback(slashTimingProfile.disappearSpeed,
                                    _sequence.timeScale);
                            }
                        }
                    }));
            }

            // Cleanup: hides the entity and visuals, resets the blend weight to 0, ends the action
            // and clears _sequence so Shutdown no longer tries to kill it.
            sequence.AppendCallback(() =>
            {
                TurnOffEntities(true, true);
                blender.ApplyWeight(0f);

                EndAction();
                _sequence = null;
            });
        }

        /// <summary>
        /// Fires the first remaining curve trigger whose normalized value t has reached, then
        /// removes it whether or not the behavior handles it. Only one fires per tick: with
        /// triggers at 0.3 and 0.35 and a tick going from 0.2 to 0.4, the 0.3 trigger fires now and
        /// the 0.35 trigger on the next tick.
        /// </summary>
        protected void DoAttackTrigger(float t, Vector3 position, Vector3 dir, Quaternion slashRot)
        {
            var trigger = _activeTriggers.Find(x => x.triggerMode == AttackTrigger.AttackTriggerMode.AttackAnimationCurve && x.triggerNormalizedValue <= t);
            if (trigger != null)
            {
                _activeTriggers.Remove(trigger);
                if (attackBehavior != null)
                {
                    if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.AttackTrigger))
                    {
                        var triggerData = new AttackTriggerData
                        {
                            attackPosition = position + _followTranslation,
                            attackDirection = dir,
                            slashRotation = slashRot
                        };

                        attackBehavior.AttackTrigger(trigger, triggerData);
                    }
                }
            }
        }

        #endregion

        #region ThrustAttack

        /// <summary>
        /// BaseThrustAttack adds appear, anticipate and attack motion; this appends the blend back
        /// from 0 to 1 and the same cleanup used by slashes.
        /// </summary>
        protected virtual void ThrustAttack(Vector3 position, float range)
        {
            BaseThrustAttack(position, range, out var sequence, out var blender, out var profile);

            sequence.Append(blender.DoBlendWeight(0f, 1f, profile.disappearSpeed)
                .SetEase(profile.disappearEase));
            
            sequence.AppendCallback(() =>
            {
                TurnOffEntities(true, true);
                blender.ApplyWeight(0f);
                EndAction();
                _sequence = null;
            });
        }

        /// <summary>
        /// Builds the shared part of a thrust or punch and hands the sequence, blender and profile
        /// back through out parameters, so the caller can append the disappear and cleanup steps.
        /// </summary>
        protected virtual void BaseThrustAttack(Vector3 position, float range, out Sequence sequence,
            out ItemTransformBlend blender, out TimingProfile profile)
        {
            position.y = attackYPosition;

            _attackPosGizmo = position;
            _followOrigin = Origin;

            BeginAction();

            // The thrust starts from a temporary anchor point, optionally at a fixed height.
            Vector3 sourcePos = _anchorProvider.GetTemporaryAnchor(1f);
            if(useOverrideAnchorPosY == true)
            {
                sourcePos.y = overrideAnchorPosY;
            }

            ThrustAttackPreparation(sourcePos, position, out var anticipatePos);

            var attackComp = CreateAttackComponent();
            attackComp.damage = _statProvider.GetWeaponDamage(_weaponData, _instancedItem.Rarity, _instancedItem);
            attackComp.force = _statProvider.GetWeaponKnockback(_weaponData, _instancedItem.Rarity);
            attackComp.forceOrigin = Origin;
            attackComp.critChance = _statProvider.GetWeaponCritChance(_weaponData, _instancedItem.Rarity, _instancedItem);
            attackComp.critModifier = _statProvider.GetWeaponCritModifier(_weaponData, _instancedItem.Rarity, _instancedItem);

            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.PostProcessAttackComponent))
                {
                    attackBehavior.PostProcessAttackComponent(ref attackComp);
                }
            }

            if (IsSetAttackComponent)
            {
                entityManager.SetComponentData(_attackEntity, attackComp);
            }

            // The trail is set up from the target as passed in, before the minimum-range push
            // below changes the endpoint.
            _trailInfo = new WeaponTrailInfo
            {
                position = position,
                direction = position - sourcePos,
                rotation = _attackTransform.rotation * Quaternion.Euler(offsetRotThrustTrail),
                pattern = TrailPattern.Thrust
            };

            profile = timingProfile.tween;

            if (_weaponMaterial)
            {
                _weaponMaterial.SetFloat(DissolveIntensityID, 0f);
            }

            var mountingSlot = _mountingProvider.GetMountingSlot(_instancedItem);

            if (useWeaponController == true)
            {
                blender = new ItemTransformBlend(_weaponController, mountingSlot);
            }
            else
            {
                blender = new ItemTransformBlend(_attackTransform, mountingSlot);
            }

            if (attackBehavior != null)
            {
                if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomBlender))
                {
                    attackBehavior.CustomBlender(blender);
                }
            }

            // Weight 1 now; the appear tween takes it to 0.
            blender.UpdateTarget = true;
            blender.Rebuild();
            blender.ApplyWeight(1f);

            // Enforces the minimum reach. With range 5 and 0.8, a target 2.5 units away is moved
            // to 4 units along the same direction and its height reset to attackYPosition.
            var checkDistance = Vector3.Distance(sourcePos, position);
            var targetDir = (position - sourcePos).normalized;
            if (checkDistance < range * thrustMinRangePercent)
            {
                position = sourcePos + targetDir * range * thrustMinRangePercent;
                position.y = attackYPosition;
            }

            // Example for the non-fixed mode: 5 units from the anticipation point at attackSpeed
            // 10 gives 0.5 seconds.
            var attackTimeUntilAttack = isThrustAttackSpeedFixTime ? profile.attackSpeed : Vector3.Distance(position, anticipatePos) / profile.attackSpeed;
            var totalTime = profile.appearSpeed + attackTimeUntilAttack + profile.disappearSpeed;
            var cooldown = GetCooldown();

            var timeScale = totalTime <= cooldown ? 1f : totalTime / cooldown;

            //If there is a thrust hitbox defined

            var useAlternateHitbox = false; 

            // Estimates how many frames the attack motion lasts after scaling. If that is no more
            // than thresholdFrame per unit of travel, a single stretched hitbox covering the whole
            // path is used instead. Example: 0.1 s, timeScale 2, 60 fps gives 3 frames; 4 units
            // times 10/12 gives 3.33, so the alternate hitbox is chosen. At timeScale 1 it is 6
            // frames and the normal hitbox is used.
            if (thrustCastingEntityPrefab != null)
            {
                //if hit window frametime fall below a threshold should use custom hitbox
                _fps = Time.smoothDeltaTime > 0f ? (1.0f / Time.smoothDeltaTime) : 60.0f;
                var thresholdFrame = 10f / 12f;

                if (!isThrustAttackSpeedFixTime)
                {
                    thresholdFrame = 1.5f;
                }

                var dist = Vector3.Distance(position, anticipatePos);
                var hitframeTime = attackTimeUntilAttack / timeScale * _fps;
                var threshold = thresholdFrame * dist;

                if (hitframeTime <= threshold)
                {
                    useAlternateHitbox = true;
                }
            }

            sequence = DOTween.Sequence();

            _sequence = sequence;
            _sequence.timeScale = timeScale;

            // The appear blend from 1 to 0, joined with the move to the anticipation point, which
            // finishes 0.02 seconds sooner.
            sequence.Append(blender.DoBlendWeight(1f, 0f, profile.appearSpeed).SetEase(profile.appearEase));
            
            // Follow mode moves both ends of the anticipation path by the hero's displacement,
            // while the weapon keeps aiming at the fixed target position.
            if (_followHero)
            {
                sequence.Join(DOTween.To(() => 0f, t =>
                {
                    var inpos = anticipatePos;
                    inpos = inpos + (Origin - _followOrigin);
                    var x = Vector3.Lerp(sourcePos + (Origin - _followOrigin), inpos, t);
                    _attackTransform.position = x;

                    var dir = (position - x).normalized;
                    var offsetWeaponRotation = Quaternion.Euler(0, 0, rotationWeaponAxisZ);

                    if (attackBehavior != null)
                    {
                        if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.CustomOffsetRotation))
                        {
                            offsetWeaponRotation = attackBehavior.CustomOffsetRotation(rotationWeaponAxisZ);
                        }
                    }

                    _attackTransform.transform.rotation = Quaternion.LookRotation(dir, Vector3.up) * offsetWeaponRotation;
                    _trailInfo.position = _attackTransform.position;
                    _trailInfo.rotation = _attackTransform.rotation *
                                          Quaternion.Euler(offsetRotThrustTrail);
                    _trailInfo.direction = dir;
                    UpdateAttackProgress(t);
                }, 1f, profile.appearSpeed - 0.02f).SetEase(profile.anticipateEase));
            }
            else
            {
                sequence.Join(_attackTransform.DOMove(anticipatePos, profile.appearSpeed-0.02f).SetEase(profile.anticipateEase));
            }
                
            
            // DOMove heads for the endpoint computed above. The hitbox, the AttackStart trigger,
            // the trails and the sound all start when this tween begins.
            sequence.Append(_attackTransform.DOMove(position, attackTimeUntilAttack).OnStart(() =>
            {
                BeginState(AttackState.Attack);

                // Looks in the serialized triggers list, not _activeTriggers, and uses only the
                // first AttackStart entry.
                var timePoint = triggers.FindIndex(x => x.triggerMode == AttackTrigger.AttackTriggerMode.AttackStart);
                if (timePoint != -1)
                {
                    if (attackBehavior != null)
                    {
                        if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.AttackTrigger))
                        {
                            var triggerData = new AttackTriggerData
                            {
                                attackPosition = position + _followTranslation,
                                attackDirection = (position - sourcePos).ToPinnedY().normalized,
                            };
                            attackBehavior.AttackTrigger(triggers[timePoint], triggerData);
                        }
                    }
                }

                if (useAlternateHitbox == true)
                {
                    SpawnAlternateCastingEntity(sourcePos, position, attackComp);
                }
                else
                {
                    TurnOnCastingEntity();
                }

                ActivateTrails();
                if (attackBehavior != null)
                {
                    if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.PlayCustomAttackSound))
                    {
                        attackBehavior.PlayCustomAttackSound(_soundPlayer);
                    }
                    else
                    {
                        PlayAttackSFX();
                    }
                }
                else
                {
                    PlayAttackSFX();
                }
            }).OnUpdate(() =>
            {
                _trailInfo.position = _attackTransform.position;
                _trailInfo.rotation = _attackTransform.rotation *
                                      Quaternion.Euler(offsetRotThrustTrail);
                // Keeps the trail on the moving weapon; attack progress is reported as 0
                // throughout this phase.
                UpdateAttackProgress(0f);
                if (attackBehavior != null)
                {
                    if (attackBehavior.IsBehaviorDefined(AttackBehaviorID.OnUpdateThrustAttack))
                    {
                        attackBehavior.OnUpdateThrustAttack();
                    }
                }
            }).OnComplete(() =>
            {
                StopTrails();
                // The alternate entity is not disabled here; it expires on its own 0.15 second
                // lifetime.
                if (!useAlternateHitbox)
                {
                    TurnOffEntities(false, true);
                }
            }).SetEase(profile.attackEase));
        }
        #endregion

        /// <summary>
        /// Same as ThrustAttack except that the return blend uses DoBlendWeightLateRotation.
        /// </summary>
        protected virtual void PunchAttack(Vector3 position, float range)
        {
            BaseThrustAttack(position, range, out var sequence, out var blender, out var profile);

            sequence.Append(blender.DoBlendWeightLateRotation(0f, 1f, profile.disappearSpeed)
                .SetEase(profile.disappearEase));
            sequence.AppendCallback(() =>
            {
                TurnOffEntities(true, true);
                blender.ApplyWeight(0f);
                EndAction();
                _sequence = null;
            });
        }

        /// <summary>
        /// A snapshot of the current slash settings for SetSlashCurve(CachedSlashAttack) to restore
        /// later. The trail pattern is always stored as Slash whatever _currrentTrail holds, and
        /// offsetRotMatrix is not part of the snapshot.
        /// </summary>
        public CachedSlashAttack CachedSlashAttackParam()
        {
            var cached = new CachedSlashAttack
            {
                slashCurveCached = slashCurve,
                slashLookAtCurveCached = slashLookAtCurve,
                slashMirrorCached = mirrorMode,
                timingProfileCached = slashTimingProfile,
                trailPatternCached = TrailPattern.Slash,
                curveConfigurationCached = curveConfiguration
            };

            return cached;
        }

        /// <summary>
        /// Replaces the settings read by the next SlashAttack. UpdateWeaponOnCurve reads the curve
        /// and timing fields directly, so a change made during a slash also affects the sequence
        /// already running.
        /// </summary>
        public void SetSlashCurve(CurveConfiguration curveConfig, VectorStream3 curve, VectorStream3 lookAtCurve, TimingProfile timingProfile, SlashMirrorMode mirrorMode, TrailPattern trailPattern)
        {
            this.curveConfiguration = curveConfig;
            this.slashCurve = curve;
            this.slashLookAtCurve = lookAtCurve;
            slashTimingProfile = timingProfile;
            this.mirrorMode = mirrorMode;
            _currrentTrail = trailPattern;
        }

        public void SetSlashCurve(CachedSlashAttack cached)
        {
            curveConfiguration = cached.curveConfigurationCached;
            slashCurve = cached.slashCurveCached;
            slashLookAtCurve = cached.slashLookAtCurveCached;
            slashTimingProfile = cached.timingProfileCached;
            mirrorMode = cached.slashMirrorCached;
            _currrentTrail = cached.trailPatternCached;
        }

        /// <summary>
        /// Takes effect when the next slash builds its rotation.
        /// </summary>
        public void SetOffsetRotMatrix(Vector3 offsetRotMatrix)
        {
            this.offsetRotMatrix = offsetRotMatrix;
        }

        /// <summary>
        /// Self multiplies the offset on the right, in the trail's own frame. Otherwise the offset
        /// is conjugated by slashRot; on the default path, where rotTrail equals slashRot, the
        /// result simplifies to quaternion * slashRot, so the offset is applied in world axes
        /// before the slash rotation.
        /// </summary>
        protected Quaternion SetOffsetTrailRotation(Quaternion rotTrail, Quaternion quaternion, Quaternion slashRot)
        {
            if (rotTrailSpace == Space.Self)
            {
                rotTrail = rotTrail * quaternion;
            }
            else
            {
                rotTrail = rotTrail * Quaternion.Inverse(slashRot) *
                         quaternion * slashRot;
            }

            return rotTrail;
        }

        /// <summary>
        /// Hook for subclasses to change the slash direction. The result drives the curve frame,
        /// the handle pull-back, the trail direction and the trigger data.
        /// </summary>
        protected virtual Vector3 CustomSlashDirection(Vector3 direction)
        {
            return direction;
        }
    }
}
