/*
 * Runs an equipped weapon that fires on its own. Each frame Update lowers actionTimer and, once it
 * reaches zero while play is allowed, calls the subclass's Activate. After a success the timer
 * resets to a jittered cooldown; after a failure it resets to the shorter target-finding delay.
 * VContainer injects the stat, sound, proximity and hero providers, and SetData must hand over the
 * InstancedItem before Start, because Start reads its power-ups and cooldown. Subclasses run an
 * attack through BeginAction, BeginState and EndAction, which raise events and hide or show the
 * mounted item, and drive trails through ConfigureTrails, ActivateTrails, StopTrails and the
 * progress updates. Power-up values on the item are summed into fractional chances for gold,
 * poison-cloud, curse and lamb effects, and ConfigureProcData writes proc settings onto an
 * AttackComponent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using DG.Tweening;
using TrailsFX;
using UnityEngine;
using VContainer;


namespace NORDEVEX
{
    /// <summary>
    /// Base for an equipped weapon that fires on its own: Update counts actionTimer down and calls
    /// Activate once it reaches zero while the hero is alive, combat is ready and no action is
    /// running.
    /// </summary>
    public abstract class ItemPlayerBase : MonoBehaviour, IWeaponPlayer, IWeaponTrailInfoProvider, IAnchoredItem
    {
        /// <summary>
        /// Filled by VContainer injection; Update reads _heroSystemProvider and _statProvider on
        /// every frame without null checks, so injection has to finish before the first Update.
        /// </summary>
        [Inject] protected ICharacterActor _characterActor;
        [Inject] protected IHeroSystemStat _heroSystemProvider;
        [Inject] protected IWeaponStatProvider _statProvider;
        [Inject] protected IProximityProvider _proximityProvider;
        [Inject] protected ISoundPlayer _soundPlayer;
        [Inject] protected IHeroPositionProvider _heroPositionProvider;
        [Inject] protected ICharacterStatProvider _characterStatProvider;

        /// <summary>
        /// Shader property IDs are resolved once per type and shared by every weapon instance;
        /// ConfigureMaterial writes through them.
        /// </summary>
        protected static int DissolveColorID = Shader.PropertyToID("_DissolveColor");
        protected static readonly int TextureOffsetID = Shader.PropertyToID("_TextureOffset");

        protected static int EmissionIntensityID = Shader.PropertyToID("_EmissionIntensity");
        protected static int EmissionColorID = Shader.PropertyToID("_EmissionColor");
        public IWeaponStatProvider WeaponStatProvider => _statProvider;

        /// <summary>
        /// Handed to the TargetFinder created in Start.
        /// </summary>
        [SerializeField] protected GetTargetPolicyMode getTargetPolicyMode;

        [SerializeField] protected ShakeType shakeType;
        [SerializeField] protected AudioBundle attackSound;
        [SerializeField] protected bool customDissolveColor;

        [ColorUsage(true, true)]
        [SerializeField]
        protected Color dissolveColor;

        [SerializeField] protected bool enableWeaponEmission;
        /// <summary>
        /// Fractional spread applied to each cooldown after a successful activation; zero turns the
        /// random factor off and keeps the cooldown exact.
        /// </summary>
        [SerializeField] protected float cooldownJitter;
        [SerializeField] protected ItemEmissionConfiguration emissionConfiguration;
        /// <summary>
        /// Written to the material's _TextureOffset property by ConfigureMaterial.
        /// </summary>
        [SerializeField] private Vector2 itemTextureOffset;
        [SerializeField] protected bool hasProcEffect;

        /// <summary>
        /// ConfigureProcData reads this to choose between the proc handler, preset status values
        /// and values taken from weapon secondary stats.
        /// </summary>
        [SerializeField] protected ProcConfiguration procConfiguration;
        /// <summary>
        /// OnBeginAction is raised by BeginAction and OnEndAction by EndAction, so listeners see
        /// one begin and one end per attack when subclasses pair those calls.
        /// </summary>
        public event Action OnBeginAction;
        public event Action OnEndAction;

        /// <summary>
        /// Raised only by BeginState; the Anticipate state set inside BeginAction does not raise
        /// it.
        /// </summary>
        public event Action<AttackState> OnAttackState;

        /// <summary>
        /// Both providers are set from outside through SetAnchorProvider and SetMountingProvider.
        /// BeginAction and EndAction call _mountingProvider without a null check, so it has to be
        /// set before the first attack.
        /// </summary>
        protected IAnchorProvider _anchorProvider;
        protected IMountingProvider _mountingProvider;

        /// <summary>
        /// General Action Timer
        /// </summary>
        public float actionTimer;

        /// <summary>
        /// Incremented once for each successful Activate in Update, and never for a failed one.
        /// </summary>
        protected int attackCount;
        protected AttackState _attackState;

        /// <summary>
        /// Counts failed activations since the last success and is reset to 0 when Activate
        /// succeeds; while it is above zero, Update keeps IsReady true.
        /// </summary>
        protected int currentPrioritySpotPriority;
        protected Vector3 _anchoredPosition;

        protected Vector3 _attackPosGizmo = default;
        protected Vector3 _targetAttackPosition;

        /// <summary>
        /// _isInAction stops ShouldPlay from starting another attack, _isReady backs IsReady, and
        /// _isShutdown makes Update return at once.
        /// </summary>
        protected bool _isInAction;
        protected bool _isReady;
        protected bool _isShutdown;

        protected InstancedItem _instancedItem;
        protected InventoryWeaponData _weaponData;

        public InstancedItem InstancedItem => _instancedItem;
        public InventoryWeaponData WeaponData => _weaponData;

        /// <summary>
        /// Materials queued through DestroyLater; DestroySelf destroys them and then clears the
        /// list.
        /// </summary>
        private List<Material> _instancedMaterials = new List<Material>();

        private TrailEffect _trailEffect;
        private List<TrailBehavior> _trailBehaviors;

        /// <summary>
        /// Its pattern filters ValidTrails and its scale is changed only by SetTrailScale;
        /// GetTrailInfo hands it out.
        /// </summary>
        protected WeaponTrailInfo _trailInfo = new WeaponTrailInfo();

        public bool IsShutdown => _isShutdown;

        [SerializeField] protected AimingMode aimingMode;
        protected TargetFinder _targetFinder;
        public int AttackCount => attackCount;

        public AttackState AttackState => _attackState;

        /// <summary>
        /// Null means no live target. AimLiveTarget then returns the default value, and ClearAim
        /// returns the field to null.
        /// </summary>
        protected LiveAimTarget? _aimLiveTarget;
        public bool HasAimLiveTarget => _aimLiveTarget.HasValue;
        public LiveAimTarget AimLiveTarget => _aimLiveTarget ?? default;

        public virtual bool UpdateAimLiveTarget => true;

        /// <summary>
        /// The base returns null, which callers can read as no custom speed for the given distance
        /// to the anchor.
        /// </summary>
        public virtual float? CustomSpeedSimulation(float magnitudeToAnchor) => default;

        public abstract AttackComponent CreateAttackComponent();

        public virtual float RotationModifier => 1;

        public void ClearAim() => _aimLiveTarget = null;

        public virtual void AimAt(Vector3 position)
        {
        }

        protected void DestroyLater(Material material)
        {
            // Each material is queued at most once, so DestroySelf never destroys the same
            // instance twice.
            if (!_instancedMaterials.Contains(material))
            {
                _instancedMaterials.Add(material);
            }
        }

        /// <summary>
        /// Must run before Start, which writes the power-up lists onto _instancedItem and reads its
        /// rarity for the first cooldown.
        /// </summary>
        public virtual void SetData(InstancedItem data)
        {
            _instancedItem = data;
            // Stays null when the item data is not an InventoryWeaponData; cooldown and stat
            // lookups then receive null.
            _weaponData = _instancedItem.ItemData as InventoryWeaponData;
        }

        public void SetAnchorProvider(IAnchorProvider provider)
        {
            _anchorProvider = provider;
        }

        public void SetMountingProvider(IMountingProvider provider)
        {
            _mountingProvider = provider;
        }

        /// <summary>
        /// Each of the three changes is gated by its own setting, so a weapon with none enabled
        /// leaves the material exactly as it was.
        /// </summary>
        protected void ConfigureMaterial(Material weaponMaterial)
        {
            if (customDissolveColor)
            {
                weaponMaterial.SetColor(DissolveColorID, dissolveColor);
            }

            // A zero offset leaves the material's own texture offset untouched.
            if (itemTextureOffset != Vector2.zero)
            {
                weaponMaterial.SetVector(TextureOffsetID, itemTextureOffset);
            }

            if (enableWeaponEmission)
            {
                weaponMaterial.SetColor(EmissionColorID, emissionConfiguration.emissionColor);
                weaponMaterial.SetFloat(EmissionIntensityID, emissionConfiguration.intensity);
            }
        }

        /// <summary>
        /// Nothing plays when no sound bundle is assigned; throttling is left to the sound player.
        /// </summary>
        protected void PlayAttackSFX()
        {
            if (attackSound != null) _soundPlayer.PlayThrottledSFXSound(attackSound);
        }

        /// <summary>
        /// Reaches only trails that follow the animation curve; UpdateAttackProgress below reaches
        /// the tween-driven ones. Both pass the current attack state along with the progress.
        /// </summary>
        protected void UpdateAnimationCurveProgress(float progress)
        {
            foreach (var t in ValidTrails)
            {
                if (t.UpdateMode == TrailUpdateMode.AttackAnimationCurve)
                    t.OnTrailUpdate(_attackState, progress);
            }
        }

        protected void UpdateAttackProgress(float progress)
        {
            foreach (var t in ValidTrails)
            {
                if (t.UpdateMode == TrailUpdateMode.AttackAnimationTween)
                    t.OnTrailUpdate(_attackState, progress);
            }
        }

        /// <summary>
        /// Trails tagged with no pattern always run; patterned trails run only while their pattern
        /// matches the current trail info.
        /// </summary>
        protected IEnumerable<TrailBehavior> ValidTrails => _trailBehaviors
            .Where(x => x.TrailPattern == TrailPattern.None || x.TrailPattern == _trailInfo.pattern);

        /// <summary>
        /// Must run before ValidTrails is enumerated, because _trailBehaviors stays null until this
        /// call and the Where in ValidTrails would then throw.
        /// </summary>
        protected virtual void ConfigureTrails(GameObject attackTransform)
        {
            _trailEffect = attackTransform.GetComponent<TrailEffect>();
            // Trail behaviours are read from this object, while the TrailEffect comes from the
            // attack object passed in.
            _trailBehaviors = GetComponents<TrailBehavior>().ToList();
            _trailBehaviors.ForEach(t => t.OnTrailConfigure(this));
            // Trails start stopped, so nothing draws until ActivateTrails is called.
            StopTrails();
        }

        /// <summary>
        /// ValidTrails is evaluated anew on each call. If _trailInfo.pattern changes between
        /// ActivateTrails and StopTrails, the two calls reach different sets of behaviours.
        /// </summary>
        protected virtual void ActivateTrails()
        {
            if (_trailEffect) _trailEffect.active = true;
            foreach (var t in ValidTrails)
            {
                t.OnTrailActivate();
            }
        }

        protected virtual void StopTrails()
        {
            if (_trailEffect) _trailEffect.active = false;
            foreach (var t in ValidTrails)
            {
                t.OnTrailStop();
            }
        }

        protected virtual void SetTrailScale(float trailScale)
        {
            // Zero or negative scales are ignored and the previous scale stays.
            if (trailScale > 0) _trailInfo.scale = trailScale;
        }

        /// <summary>
        /// The setter calls OnAnchoredPositionUpdated on every assignment, even when the new value
        /// equals the old one.
        /// </summary>
        public Vector3 AnchoredPosition
        {
            get => _anchoredPosition;
            set
            {
                _anchoredPosition = value;
                OnAnchoredPositionUpdated();
            }
        }


        public bool IsInAction => _isInAction;

        /// <summary>
        /// Assigned by Update on every frame; the setter turns the bool into Ready or InCountdown
        /// for the stat provider.
        /// </summary>
        public bool IsReady
        {
            get => _isReady;
            set
            {
                // The stat provider is told only on a real change, not every frame.
                if (_isReady != value)
                {
                    _isReady = value;
                    _statProvider.ItemPlayStatusChanged(_instancedItem,
                        _isReady ? ItemPlayStatus.Ready : ItemPlayStatus.InCountdown);
                }
            }
        }

        /// <summary>
        /// Setting _isInAction makes ShouldPlay return false, so Update cannot start another
        /// activation until EndAction runs, even if the timer has already expired.
        /// </summary>
        protected virtual void BeginAction()
        {
            _isInAction = true;
            _mountingProvider.HideItem(_instancedItem);
            _attackState = AttackState.Anticipate;
            OnBeginAction?.Invoke();
        }

        /// <summary>
        /// Subclasses move through the attack phases here; the state is stored before listeners are
        /// told, so a handler that reads AttackState sees the new value.
        /// </summary>
        protected void BeginState(AttackState state)
        {
            _attackState = state;
            OnAttackState?.Invoke(state);
        }

        /// <summary>
        /// The base IsUnHolsterRequired returns false, so unless a subclass overrides it, the item
        /// is shown again at the end of every action.
        /// </summary>
        protected virtual void EndAction()
        {
            _isInAction = false;
            // Items that need unholstering stay hidden after the action ends.
            if (!IsUnHolsterRequired())
            {
                _mountingProvider.ShowItem(_instancedItem);
            }

            OnEndAction?.Invoke();
        }


        /// <summary>
        /// Origin reads this transform's position, so the weapon object must have a parent.
        /// </summary>
        protected Transform ContainerTransform => transform.parent;

        protected virtual void Start()
        {
            _statProvider.GetWeaponPowerUps(_instancedItem, out var powerUps, out var dynamicPowerUps);
            // Missing power-up lists are replaced with empty ones, so the Any calls in
            // HaveCurseStatus and HaveLambStatus never see null.
            _instancedItem.PowerUps = powerUps ?? new List<ItemPowerUp>();
            _instancedItem.DynamicPowerUps = dynamicPowerUps ?? new List<DynamicPowerUpResolverBase>();
            // A random first delay of at least 0.1 seconds spreads the first shots of several
            // weapons apart; since it is above zero, the weapon always starts not ready.
            actionTimer = UnityEngine.Random.Range(0.1f, GetCooldown());
            _isReady = actionTimer <= 0;
            // Created here rather than in the constructor because it needs the injected proximity
            // provider.
            _targetFinder = new TargetFinder(aimingMode, _proximityProvider);
            _targetFinder.SetModeGetTargetPolicy(getTargetPolicyMode);
        }
        /// <summary>
        /// The stat provider's attack-speed value is used directly as a delay in seconds, both for
        /// the first random delay and for each cooldown.
        /// </summary>
        protected virtual float GetCooldown() =>
            _statProvider.GetWeaponAttackSpeed(_weaponData, _instancedItem.Rarity, _instancedItem);

        /// <summary>
        /// Multiplies the time taken off actionTimer each frame. A subclass that returns 2 with a
        /// cooldown of 2 fires about every second.
        /// </summary>
        protected virtual float GetActionTimerScale()
        {
            return 1;
        }

        public Vector3 Origin => ContainerTransform.position;


        public virtual bool FreeUpdateAnchorOnAction => true;

        /// <summary>
        /// Checks run cheapest first: a running action, then the stat provider's combat readiness,
        /// then the subclass hook.
        /// </summary>
        protected bool ShouldPlay()
        {
            if (_isInAction) return false;
            if (!_statProvider.IsCombatReady)
            {
                return false;
            }

            return CheckActiveAble();
        }

        protected virtual bool CheckActiveAble()
        {
            return true;
        }

        protected bool ShouldCooldown()
        {
            return true;
        }

        protected virtual void OnUpdate()
        {
        }

        /// <summary>
        /// Called with true after a successful activation and false after a failed one, each time
        /// after actionTimer has been reset.
        /// </summary>
        protected virtual void OnCooldown(bool activated)
        {
        }

        /// <summary>
        /// Runs only while active and not shut down, and does nothing while the hero is dead, so
        /// the timer pauses then.
        /// </summary>
        protected virtual void Update()
        {
            if (_isShutdown || _heroSystemProvider.IsHeroDead) return;

            // ShouldCooldown always returns true here, so the timer runs down every frame the
            // weapon is not shut down and the hero is alive.
            if (ShouldCooldown()) actionTimer -= GetActionTimerScale() * Time.deltaTime;

            if (ShouldPlay() && actionTimer <= 0)
            {
                // Activate runs only when the timer has expired and ShouldPlay allows it; its bool
                // result picks which delay comes next.
                if (Activate())
                {
                    currentPrioritySpotPriority = 0;
                    // With a cooldown of 2 and a jitter of 0.1 the next delay falls between 1.8
                    // and 2.2 seconds.
                    actionTimer = GetCooldown() *
                                  (cooldownJitter != 0 ? UnityEngine.Random.Range(1 - cooldownJitter, 1 + cooldownJitter) : 1);

                    attackCount++;
                    OnCooldown(true);
                }
                else
                {
                    // A failed activation, for example with no target found, retries after the
                    // shorter target-finding delay instead of a full cooldown, and counts the
                    // misses.
                    currentPrioritySpotPriority++;
                    actionTimer =
                        _statProvider.GetWeaponTargetFindingDelay(_weaponData, _instancedItem.Rarity);
                    OnCooldown(false);
                }
            }

            // A weapon that has missed at least once since its last success still reports Ready
            // while it waits for the retry.
            IsReady = actionTimer <= 0 || currentPrioritySpotPriority > 0;
            // Subclass per-frame work runs after the timer and readiness have been updated for
            // this frame.
            OnUpdate();
        }

        public virtual void Setup()
        {
        }

        /// <summary>
        /// Same effect as Shutdown; kept as the public entry that does not need an override.
        /// </summary>
        public void DisableWeapon()
        {
            Shutdown();
        }

        public virtual void Shutdown()
        {
            // The object is deactivated before the flag is set; once deactivated, Unity no longer
            // calls Update.
            gameObject.SetActive(false);
            _isShutdown = true;
        }

        /// <summary>
        /// Queued materials are destroyed before the GameObject, so instanced materials created for
        /// this weapon do not outlive it.
        /// </summary>
        public virtual void DestroySelf()
        {
            _instancedMaterials.ForEach(Destroy);
            _instancedMaterials.Clear();
            Destroy(gameObject);
        }

        /// <summary>
        /// The base always reports failure, so a subclass that does not override this only ever
        /// reschedules at the target-finding delay.
        /// </summary>
        public virtual bool Activate()
        {
            return false;
        }

        protected virtual void OnAnchoredPositionUpdated()
        {
        }

        /// <summary>
        /// True when any DropMoreGoldWhenKill power-up adds a positive chance.
        /// </summary>
        public bool KillTrack => ChanceDropMoreGoldWhenKill() > 0;

        /// <summary>
        /// Returns 0 when the list is null or empty. Otherwise it sums only DropMoreGoldWhenKill
        /// values and divides by 100, which gives 0 when none match.
        /// </summary>
        public virtual float ChanceDropMoreGoldWhenKill()
        {
            if (_instancedItem.PowerUps != null && _instancedItem.PowerUps.Count > 0f)
            {
                float chanceBonus = 0f;
                foreach (var powerup in _instancedItem.PowerUps)
                {
                    if (powerup.itemStatID == ItemStatID.DropMoreGoldWhenKill)
                    {
                        chanceBonus += powerup.value;
                    }
                }

                // Power-up values are percentages: two power-ups of 5 give 10, returned as 0.1.
                return chanceBonus / 100f;
            }

            return 0;
        }

        /// <summary>
        /// Starts as an empty proc with status None, so an item with neither a curse nor a lamb
        /// power-up gets zero chance, duration and value.
        /// </summary>
        public virtual ProcData GetAdditionProcData()
        {
            ProcData procData = new ProcData
            {
                useProcHandler = false,
                statusEffectID = StatusEffectID.None,
                chance = 0,
                duration = 0,
                value = 0,
                indicatorParameter = 0
            };
            // Curse takes priority: when both curse and lamb power-ups exist, only the curse is
            // applied.
            if (HaveCurseStatus)
            {
                procData.useProcHandler = false;
                procData.statusEffectID = StatusEffectID.CurseStatus;
                var curseStatusOnHitData = GetCurseStatusOnHitData();
                procData.chance = curseStatusOnHitData.x;
                procData.value = curseStatusOnHitData.y;
                procData.duration = curseStatusOnHitData.z;
                procData.indicatorParameter = 0;
            }
            else if (HaveLambStatus)
            {
                procData.useProcHandler = false;
                procData.statusEffectID = StatusEffectID.LambStatus;
                var lambData = GetLambStatusOnHitData();
                procData.chance = lambData.x;
                procData.value = lambData.y;
                procData.duration = lambData.z;
            }

            return procData;
        }

        /// <summary>
        /// Has no null check and relies on Start having replaced a missing list with an empty one.
        /// </summary>
        protected bool HaveCurseStatus =>
            _instancedItem.PowerUps.Any(pU => pU.itemStatID == ItemStatID.ApplyCursePercentBaseDmg);

        /// <summary>
        /// Returns (chance as a fraction, damage ratio, duration). Zero chance or zero curse
        /// duration yields all zeros.
        /// </summary>
        public virtual float3 GetCurseStatusOnHitData()
        {
            // Example: curse power-ups of 4 and 6, a base ratio of 0.5 and a dynamic bonus of -0.7
            // give a chance of 0.1 and a ratio of -0.2, which is clamped to 0, so the result is
            // (0.1, 0, duration).
            if (_instancedItem.PowerUps != null && _instancedItem.PowerUps.Count > 0f)
            {
                float chanceCurseBonus = 0f;
                foreach (var powerup in _instancedItem.PowerUps)
                {
                    if (powerup.itemStatID == ItemStatID.ApplyCursePercentBaseDmg)
                    {
                        chanceCurseBonus += powerup.value;
                    }
                }

                if (chanceCurseBonus == 0f)
                {
                    return float3.zero;
                }

                var curseStatusDuration = _characterStatProvider.GetCurseStatusDuration;

                if (curseStatusDuration == 0f)
                {
                    return float3.zero;
                }

                var curseStatusDamageBaseRatio = _characterStatProvider.GetCurseStatusDamageBaseRatio;
                if (_instancedItem.DynamicPowerUps != null && _instancedItem.DynamicPowerUps.Count > 0f)
                {
                    foreach (var powerup in _instancedItem.DynamicPowerUps)
                    {
                        if (powerup.dynamicPowerUpResolver.powerupStatID == PowerUpStatID.CurseStatusDmgRatio)
                        {
                            // Dynamic resolvers here get this item and a null source, whereas
                            // GetChanceGivingGoldOnHit passes each power-up's own affected and
                            // source items.
                            var damageRangePercent = powerup.dynamicPowerUpResolver.Resolve(_instancedItem, null);
                            curseStatusDamageBaseRatio += damageRangePercent;
                        }
                    }
                }
                
                // Dynamic power-ups can push the ratio below zero; it is clamped to zero.
                curseStatusDamageBaseRatio = curseStatusDamageBaseRatio< 0 ? 0 : curseStatusDamageBaseRatio;
                return new float3(chanceCurseBonus / 100f, curseStatusDamageBaseRatio, curseStatusDuration);
            }

            return 0;
        }

        /// <summary>
        /// Packs the gold chance in x and the poison-cloud chance in y, both as fractions.
        /// </summary>
        public virtual float2 GetChanceGiveItemOnHit()
        {
            return new float2(GetChanceGivingGoldOnHit(), GetChanceGivePoisonCloudOnHit());
        }

        public bool HaveLambStatus =>
            _instancedItem.PowerUps.Any(pU => pU.itemStatID == ItemStatID.ApplyLambStatusOnHit);

        /// <summary>
        /// Returns (chance as a fraction, 0, duration); zero when there is no chance or no lamb
        /// duration.
        /// </summary>
        public float3 GetLambStatusOnHitData()
        {
            // Two lamb power-ups of 15 give (0.3, 0, duration); the y slot has no damage ratio for
            // lamb and stays 0. The int 0 at the end widens to a float3 of zeros.
            if (_instancedItem.PowerUps != null && _instancedItem.PowerUps.Count > 0f)
            {
                float percentBonus = 0f;
                foreach (var powerup in _instancedItem.PowerUps)
                {
                    if (powerup.itemStatID == ItemStatID.ApplyLambStatusOnHit)
                    {
                        percentBonus += powerup.value;
                    }
                }

                if (percentBonus == 0f)
                {
                    return float3.zero;
                }

                var statusDuration = _characterStatProvider.GetLambStatusDuration;

                if (statusDuration == 0f)
                {
                    return float3.zero;
                }

                return new float3(percentBonus / 100f, 0, statusDuration);
            }

            return 0;
        }

        /// <summary>
        /// The gold chance comes only from dynamic power-ups, each resolved against its own
        /// affected and source items, and is divided by 100 like the static chances.
        /// </summary>
        public virtual float GetChanceGivingGoldOnHit()
        {
            if (_instancedItem.DynamicPowerUps != null && _instancedItem.DynamicPowerUps.Count > 0f)
            {
                float chanceBonus = 0f;
                foreach (var powerup in _instancedItem.DynamicPowerUps)
                {
                    if (powerup.dynamicPowerUpResolver.powerupStatID == PowerUpStatID.ChanceToGetGoldOnHit)
                    {
                        chanceBonus += powerup.dynamicPowerUpResolver.Resolve(powerup.affectedInstancedItem,
                            powerup.sourceInstancedItem);
                    }
                }

                return chanceBonus / 100f;
            }

            return 0;
        }

        /// <summary>
        /// Unlike the chance getters, the value is returned as stored and is not divided by 100. A
        /// null item or a null list gives 0.
        /// </summary>
        public virtual float GetExtraLifeStealEnemiesDead()
        {
            if (_instancedItem?.PowerUps != null)
            {
                // Only the first matching power-up counts; later duplicates are ignored, unlike
                // the summing methods.
                var powerup = _instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.ExtraLifeStealEnemiesDead);
                if (powerup != -1)
                {
                    return _instancedItem.PowerUps[powerup].value;
                }
            }

            return 0; 
        }

        /// <summary>
        /// Sums GivePoisonCloudOnHitPercent power-ups; values of 10 and 5 give 0.15.
        /// </summary>
        public virtual float GetChanceGivePoisonCloudOnHit()
        {
            if (_instancedItem.PowerUps != null && _instancedItem.PowerUps.Count > 0f)
            {
                float chanceBonus = 0f;
                foreach (var powerup in _instancedItem.PowerUps)
                {
                    if (powerup.itemStatID == ItemStatID.GivePoisonCloudOnHitPercent)
                    {
                        chanceBonus += powerup.value;
                    }
                }

                return chanceBonus / 100f;
            }

            return 0;
        }

        public WeaponTrailInfo GetTrailInfo()
        {
            return _trailInfo;
        }

        /// <summary>
        /// True when the item's dynamic secondary damage carries any impact type other than
        /// Standard.
        /// </summary>
        protected virtual bool ForceProcEffect => _instancedItem.DynamicSecondaryDamageData.impactType != ImpactType.Standard;

        /// <summary>
        /// Requires both a non-null tag on the dynamic secondary damage data and that the item
        /// itself carries that tag.
        /// </summary>
        protected virtual bool TagSupportModifyImpact =>
            _instancedItem.DynamicSecondaryDamageData.itemTag != null && _instancedItem.HasTag(_instancedItem.DynamicSecondaryDamageData.itemTag);

        /// <summary>
        /// The first matching branch wins and returns early; impact modification is reached only
        /// when neither proc mode applies.
        /// </summary>
        public void ConfigureProcData(ref AttackComponent attackComp)
        {
            if (procConfiguration.useProcHandlerBehavior)
            {
                // Without a ProcChance secondary stat for this rarity, the proc-handler chance
                // falls back to 0.75.
                var chance = WeaponData.secondaryStats.GetKeyedTieredValue(_instancedItem.Rarity,
                    ItemStatID.ProcChance, out var val)
                    ? val
                    : 0.75f;

                attackComp.hasProc = true;
                attackComp.procData = new ProcData
                {
                    useProcHandler = true,
                    chance = chance
                };
                CheckDamageOverTimeBonus(ref attackComp);
                return;
            }

            if (procConfiguration.useStatusEffectProc)
            {
                // Only the first preset entry is used.
                if (procConfiguration.usePresetProcValues && procConfiguration.procValues.Count > 0)
                {
                    attackComp.hasProc = true;
                    attackComp.procData = new ProcData
                    {
                        statusEffectID = procConfiguration.statusEffectID,
                        chance = procConfiguration.procValues[0].chance,
                        duration = procConfiguration.procValues[0].duration,
                        value = procConfiguration.procValues[0].value
                    };
                    CheckDamageOverTimeBonus(ref attackComp);
                    return;
                }
                else if (procConfiguration.useWeaponSecondaryStats)
                {
                    // In this branch a missing ProcChance defaults to a certain proc (1) and a
                    // missing ProcDuration defaults to 0.
                    attackComp.hasProc = true;
                    var damage = _statProvider.GetWeaponSecondDamage(WeaponData, _instancedItem.Rarity, _instancedItem);
                    // Uprise carries the impact force as its value instead of the secondary
                    // damage.
                    if (procConfiguration.statusEffectID == StatusEffectID.Uprise)
                    {
                        WeaponData.secondaryStats.GetKeyedTieredValue(_instancedItem.Rarity,
                            ItemStatID.ImpactForce, out var impactForce);
                        damage = impactForce;
                    }


                    attackComp.procData = new ProcData
                    {
                        statusEffectID = procConfiguration.statusEffectID,
                        chance = WeaponData.secondaryStats.GetKeyedTieredValue(_instancedItem.Rarity,
                            ItemStatID.ProcChance, out var chanceValue)
                            ? chanceValue
                            : 1f,
                        duration = WeaponData.secondaryStats.GetKeyedTieredValue(_instancedItem.Rarity,
                            ItemStatID.ProcDuration, out var durationValue)
                            ? durationValue
                            : 0f,
                        value = damage
                    };
                    CheckDamageOverTimeBonus(ref attackComp);
                    return;
                }
            }

            // Also reached when status procs are enabled but neither preset values nor secondary
            // stats are selected, because that path does not return early.
            if (TagSupportModifyImpact)
            {
                ProcessModifyImpact(ref attackComp);
            }
        }

        /// <summary>
        /// Scales both procData and procData2, but only when their status is one of the damaging
        /// effects; a bonus of zero or less changes nothing.
        /// </summary>
        private void CheckDamageOverTimeBonus(ref AttackComponent attackComp)
        {
            // The bonus is a percentage: 20 multiplies damaging status values by 1.2.
            var statusDmgBonus = _characterStatProvider.CharacterStat.GetStatByID(PowerUpStatID.StatusEffectDamageRatio) / 100;
            if (statusDmgBonus > 0)
            {
                if (StatusEffectCauseDamage.Contains(attackComp.procData.statusEffectID))
                {
                    attackComp.procData.value = attackComp.procData.value * (1 + statusDmgBonus);
                }
                
                if (StatusEffectCauseDamage.Contains(attackComp.procData2.statusEffectID))
                {
                    attackComp.procData2.value = attackComp.procData2.value * (1 + statusDmgBonus);
                }
            }
        }

        /// <summary>
        /// Builds a new list on each access; it holds exactly four damaging statuses.
        /// </summary>
        private List<StatusEffectID> StatusEffectCauseDamage
        {
            get
            {
                var result = new List<StatusEffectID>();
                result.Add(StatusEffectID.Ignite);
                result.Add(StatusEffectID.Poison);
                result.Add(StatusEffectID.CurseStatus);
                result.Add(StatusEffectID.CausticStatus);
                return result;
            }
        }

        /// <summary>
        /// Does nothing when the item's dynamic impact type is Standard, so an attack with a
        /// standard item impact is left as it was.
        /// </summary>
        public virtual void ProcessModifyImpact(ref AttackComponent attackComponent)
        {
            if (_instancedItem.DynamicSecondaryDamageData.impactType != ImpactType.Standard)
            {
                // Only standard or spark impacts are replaced, so other special impact types on
                // the attack are kept.
                if (attackComponent.impactType == ImpactType.Standard || attackComponent.impactType == ImpactType.Spark)
                {
                    attackComponent.impactType = _instancedItem.DynamicSecondaryDamageData.impactType;
                }
            }
        }

        /// <summary>
        /// Base does nothing with proc points; subclasses that react to procs override it.
        /// </summary>
        public virtual void HandleProc(ProcPoint procPoint)
        {
        }

        public virtual bool IsUnHolsterRequired() => false;

        /// <summary>
        /// Returns 0 when no stat provider has been injected; otherwise the provider gets this
        /// weapon's data, rarity and item.
        /// </summary>
        public float GetLifeSteal()
        {
            return _statProvider?.GetWeaponLifeStealChance(_weaponData, _instancedItem.Rarity, _instancedItem) ?? 0;
        }
    }
}
