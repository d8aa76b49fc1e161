/*
 * Keeps the hero's state for a run: health, shield, overheal, gold, experience, level, inventory
 * points, revivals and the stat sheet that weapons and other systems read through the interfaces
 * it implements. Awake resolves shared services and subscribes to level, run and state-machine
 * events. HandleRunStart and HandleCharacterLoaded then clone the character data, reset counters,
 * set up actions and start SetupWeapon, which waits for the ECS world, places starting items and
 * loads weapon prefabs. Every inventory grid update runs RebuildStat, which recomputes
 * _characterStat in a fixed order from the base stats, stacked bonuses, item powerups, tag bonuses
 * and perks. The weapon getters combine that stat with tiered item data and ResolveDynamic, while
 * AddDamage, RestoreHealthpoint, AddExperience, AddGold and the kill statistics change the shared
 * counters and raise the events that UI, item routines and the collector listen to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using DG.Tweening;
using Rewired;
using NORDEVEX;
using System.Runtime.InteropServices;
using Sirenix.Utilities;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using VContainer;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using MoreMountains.Feedbacks;
using UnityAtoms;
using UnityAtoms.BaseAtoms;

namespace NORDEVEX
{
    public class CharacterManager : MonoBehaviour,
        IHeroSystemStat,
        ICharacterStatProvider,
        ICharacterActor,
        IHeroMovementProvider,
        IWeaponStatProvider,
        IWeaponPlayerManager,
        IProximityProvider, ICharacterControlModeProvider,
        IInputModeCombatManger,IWaveGenenerationModifier
    {
        /// <summary>
        /// Exposed through CharacterDataManifest; nothing in this class reads it directly.
        /// </summary>
        [SerializeField]
        private CharacterDataManifest characterDataManifest;

        /// <summary>
        /// Looks up item data by ItemID for the auto-equipped perk weapons in SynchronizeWeapons,
        /// for fixed-tier starter items, and for the item version of the starting selection.
        /// </summary>
        [SerializeField]
        private InventoryItemManifest inventoryItemManifest;

        /// <summary>
        /// Handed to the TagBonusProvider built in Awake, which turns the tags of equipped items
        /// into set bonuses during RebuildStat.
        /// </summary>
        [SerializeField]
        private TagManifest tagManifest;

        /// <summary>
        /// Supplies the per-point scale factors that turn raw stat points into effects (damage,
        /// dodge, range, regeneration, experience, enemy modifiers) plus caps, gold-to-HP ratios
        /// and shield conversion tables. Some getters fall back to zero when it is unassigned; most
        /// stat math reads it directly.
        /// </summary>
        [SerializeField]
        private CharacterStatScalingConfig statScalingConfig;

        /// <summary>
        /// Rows are indexed by level minus one and give the experience needed and the inventory
        /// points granted for that level; levels past the last row reuse it.
        /// </summary>
        [SerializeField]
        private ExperienceTable experienceTable;

        /// <summary>
        /// HDR color passed to Hero.Initialize together with immuneTotalTime for the immunity
        /// flicker.
        /// </summary>
        [SerializeField]
        [ColorUsage(true, true)]
        private Color flickerColor;

        /// <summary>
        /// Total immunity duration handed to Hero.Initialize; limited to 0–5 seconds in the
        /// inspector.
        /// </summary>
        [SerializeField]
        [Range(0f, 5f)]
        private float immuneTotalTime;

        /// <summary>
        /// Revive effect used when the game manager reports high-quality VFX;
        /// vfxAlternateRevivePrefab replaces it otherwise.
        /// </summary>
        [Header("VFX Revive")]
        [SerializeField]
        private GameObject vfxRevivePrefab;

        [SerializeField]
        private GameObject vfxAlternateRevivePrefab;

        /// <summary>
        /// Lifetime in seconds of a spawned revive effect; zero or less leaves the effect alive.
        /// </summary>
        [SerializeField]
        private float vfxReviveDuration;

        /// <summary>
        /// World height at which the revive effect is placed, replacing the Y of the requested
        /// position.
        /// </summary>
        [SerializeField]
        private float offsetYSpawnVFX;

        /// <summary>
        /// Seconds waited by ShowGameOverUI.
        /// </summary>
        [SerializeField]
        private float gameoverDelay = 2.5f;

        /// <summary>
        /// Source of every item the stats, routines and weapon loading read; its OnGridUpdated
        /// event triggers RebuildStat.
        /// </summary>
        [SerializeField]
        private InventoryGrid inventoryGrid;

        /// <summary>
        /// Awake overwrites any inspector value with the manifest loaded from Resources, so the
        /// loaded asset is the one GetSplineShapeData uses.
        /// </summary>
        [SerializeField]
        private WeaponSplineShapeManifest weaponSplineShapeManifest;

        /// <summary>
        /// Maps passive IDs to passive data for the meta upgrades added in PostProcessCharacterStat
        /// and for the SmallPouch landmarks.
        /// </summary>
        [SerializeField]
        private PassiveDataManifest passiveDataManifest;
        
        /// <summary>
        /// Manager of the default injection world, taken in Awake and used to create and move the
        /// hero collider entity.
        /// </summary>
        private EntityManager _entityManager;

        /// <summary>
        /// Converted once into an entity prefab by InstantiateHeroCollider; leaving it unassigned
        /// means no collider entity is created.
        /// </summary>
        [SerializeField]
        private GameObject heroColliderEntityPrefab;

        /// <summary>
        /// Stays Entity.Null until InstantiateHeroCollider runs; afterwards Update copies the hero
        /// position into its Translation each frame.
        /// </summary>
        private Entity heroColliderEntity;

        [SerializeField]
        private AnimationCurve immunityVFXAnimationCurve;

        [SerializeField]
        private AnimationCurve immunityFlickerAnimationCurve;

        /// <summary>
        /// Action definitions keyed by CharacterActionID. Dash is found by its ID for input,
        /// progress and cooldown queries, and every action whose type implements IMovementUpdate
        /// reports movement.
        /// </summary>
        [SerializeField]
        private List<CharacterActionDefinition> characterActions;

        /// <summary>
        /// Played for mask slot 0 in Shake and for EnemyHit in ShakeSingle, only while camera shake
        /// is 1 or more.
        /// </summary>
        [SerializeField]
        private MMFeedbacks feedbackHitEnemy;
        
        /// <summary>
        /// Played for mask slot 1 in Shake and for EnemyKilled in ShakeSingle.
        /// </summary>
        [SerializeField]
        private MMFeedbacks feedbackHeavyHitEnemy;
        
        /// <summary>
        /// Played at the end of AddDamage whenever the hit got past the early returns and camera
        /// shake equals 1.
        /// </summary>
        [SerializeField]
        private MMFeedbacks feedbackOnGetHit;

        [Header("Variables")]
        [SerializeField]
        private IntVariable _aimingMode;

        [SerializeField]
        private IntVariable _cameraShake;
        
        public Transform WeaponContainerTransform => _weaponContainerTransform;
        public Transform WeaponSplineContainerTransform => weaponSplineContainerTransform;
        public ExperienceTable ExperienceTable => experienceTable;
        public TagBonusProvider TagBonusProvider => _tagBonusProvider;
        public DebuffManager DebuffManager => _debuffManager;
        public BuffManager BuffManager => _buffManager;
        public DPSTracker DPSTracker => _dpsTracker;

        /// <summary>
        /// The stats whose item-driven conversion entries EmitCharacterBonusRuntimeUpdate refreshes
        /// in _resolveDynamicRuntime.
        /// </summary>
        private readonly List<PowerUpStatID> resolverItemDynamicPowerUpIDs = new List<PowerUpStatID>
        {
            PowerUpStatID.ArmorPoint, 
            PowerUpStatID.Dodge
        };

        /// <summary>
        /// Fetched with GetComponent on every access, so it needs a loaded hero; HandleRunEnd sets
        /// weaponParentTransform to null.
        /// </summary>
        public Animator CharacterAnimator => weaponParentTransform.GetComponent<Animator>();

        public Transform CharacterTransform => weaponParentTransform;

        /// <summary>
        /// The hero's transform, taken from gameManager.HeroTransform in InitializeCharacter or set
        /// through UpdateTargetTransform, and cleared when the run ends.
        /// </summary>
        private Transform weaponParentTransform;
        
        /// <summary>
        /// Parent for instantiated weapon prefabs; found under the hero as "WeaponContainer" or
        /// created there.
        /// </summary>
        private Transform _weaponContainerTransform;

        private MountingManager _mountingManager;
        
        private AnchoringManager _anchoringManager;

        private DPSTracker _dpsTracker;

        private LifeStealTracker _lifeStealTracker;

        /// <summary>
        /// Root-level GameObject created once in Awake; it is not parented to the hero, so it
        /// survives the hero being replaced between runs.
        /// </summary>
        private Transform weaponSplineContainerTransform;

        private DebuffManager _debuffManager = new DebuffManager();

        private BuffManager _buffManager = new BuffManager();

        private TagBonusProvider _tagBonusProvider;

        private CharacterData _characterData;
        public CharacterDataManifest CharacterDataManifest => characterDataManifest;
        public CharacterData CharacterData => _characterData;

        /// <summary>
        /// Live stat sheet. It is cloned from the character data at init and overwritten by
        /// CopyStats at the start of each RebuildStat, so direct edits last only until the next
        /// rebuild.
        /// </summary>
        private CharacterStat _characterStat;

        /// <summary>
        /// Modifiers from POWERUP_BONUS perks. Powerups added with it are scaled by those perks,
        /// while BlankStatMod adds them unscaled.
        /// </summary>
        private CharacterStatMod _characterStatMod;

        /// <summary>
        /// Permanent powerups replayed on every rebuild: STAT_POWERUP perks, per-floor vitality,
        /// revivals and AddPermanentPowerUp calls.
        /// </summary>
        private readonly List<Powerup> _stackedBonuses = new List<Powerup>();

        /// <summary>
        /// Powerups with a remaining duration in level loads. They are not part of RebuildStat;
        /// only GetRealCharacterStat, the enemy amount and elite count getters and weapon damage
        /// read them.
        /// </summary>
        private readonly List<TemporalPowerup> _temporalPowerups = new List<TemporalPowerup>();

        private HeroMovement _heroMovement;

        private bool _isHeroDead;

        private bool _isMovementLocked;

        private bool _isActionLocked;

        /// <summary>
        /// Added to 1 in AddGold's multiplier; 0 leaves gold gains unchanged.
        /// </summary>
        private float _goldGainModifier;

        /// <summary>
        /// Added to 1 in AddExperience's multiplier; 0 leaves experience unchanged.
        /// </summary>
        private float _experienceGainModifier;

        /// <summary>
        /// Per-level experience multiplier from the current level data, set on each level load and
        /// reset to 1 by Reset.
        /// </summary>
        private float _levelExpModifier = 1;

        /// <summary>
        /// Healing that went past max health, accumulated by RestoreHealthpoint and RecoveryHP. It
        /// is read as a dynamic stat and decays or is cleared in HandleEndLevel.
        /// </summary>
        private float _overheal;

        /// <summary>
        /// Signals that SetupWeapon has placed the starting items;
        /// HandleInstancedItemRoutineOnRunStartDelay waits on it.
        /// </summary>
        private bool _initialItemSetup;

        /// <summary>
        /// Sum of damage reported through eventCharacterHealthReduced during the floor, compared
        /// against Mathf.Epsilon for the no-damage collector event.
        /// </summary>
        private float _damageTakenInFloor;

        /// <summary>
        /// Set by OnCharacterMovement once the stage is ready, and cleared at the end of each floor
        /// and at run start.
        /// </summary>
        private bool _movedOnFloor;

        /// <summary>
        /// Number of hits that reached the damage step this floor, kept as a float because the
        /// dynamic stat solvers return it directly.
        /// </summary>
        private float _takeDamaged;

        /// <summary>
        /// True once a hit on the current floor dealt health damage; HandleEndLevel uses it to end
        /// or extend the no-damage streak.
        /// </summary>
        private bool _heroHurt;
        
        /// <summary>
        /// Consecutive floors finished without health damage, reported to the collector each time
        /// it grows.
        /// </summary>
        private int countFloorTakeNoDamage = 0;

        /// <summary>
        /// Healing multiplier cached per restoration source by GetHealingEffect; cleared on rebuild
        /// and at floor end so item changes are picked up.
        /// </summary>
        private readonly Dictionary<HealthRestorationSource, float> _healingEffects =
            new Dictionary<HealthRestorationSource, float>();

        private bool _canPayHpToBuyItem = false;
        /// <summary>
        /// True only when a BUY_WITH_HEALTH perk is present and both parts of the configured
        /// gold-to-HP ratio are nonzero.
        /// </summary>
        public bool CanPayHpToBuyItem =>
            _canPayHpToBuyItem && GoldToHpRatio.x != 0 && GoldToHpRatio.y != 0;

        /// <summary>
        /// The getter truncates the float hit counter; the setter replaces it.
        /// </summary>
        public int TakeDamagedOnFloor
        {
            get => (int)_takeDamaged;
            set => _takeDamaged = value;
        }
        
        /// <summary>
        /// With a config, buying is allowed while the remaining max health stays at or above the
        /// configured limit: max 50, price 20 and limit 30 passes. Without a config the remainder
        /// must be strictly above 1.
        /// </summary>
        public bool CheckConditionPayHpToBuyItem(float buyPrice)
        {
            if (statScalingConfig != null)
            {
                return (this.MaxHealth - buyPrice >= statScalingConfig.limitHealthWhenPayHpToBuyItem);
            }
            else
            {
                return (this.MaxHealth - buyPrice > 1);
            }
        }

        /// <summary>
        /// Share of sold or earned gold diverted into max HP, taken from the first
        /// GOLD_TO_HP_CONVERT perk during RebuildStat.
        /// </summary>
        private float _fractionGoldToHp = 0f;
        public float FractionGoldToHp => _fractionGoldToHp;

        /// <summary>
        /// Conversion runs only with a positive share and a ratio whose two parts are both nonzero.
        /// </summary>
        private bool GainFractionGoldToMaxHp => FractionGoldToHp > 0 && GoldToHpRatio.x != 0 && GoldToHpRatio.y != 0;

        /// <summary>
        /// x is the gold amount and y the HP it buys, as used by GetNumberHpConvertFromGold; zero
        /// when no config is assigned.
        /// </summary>
        public Vector2 GoldToHpRatio
        {
            get
            {
                if (statScalingConfig != null)
                    return statScalingConfig.goldToHpRatio;
                else
                    return Vector2.zero;
            }
        }
        /// <summary>
        /// Packs the super-crit chance multiplier into x and the super-crit modifier multiplier
        /// into y.
        /// </summary>
        public Vector2 SupperCritMultiplier
        {
            get
            {
                if (statScalingConfig != null)
                    return new Vector2(statScalingConfig.superCritChanceMultiplier, statScalingConfig.superCritModifierMultiplier);
                else
                    return Vector2.zero;
            }
        }
        private bool _allWeaponUsesAttackSpeedOfTheSlowestWeapon = false;
        /// <summary>
        /// Set from the SYNERGIZE_WEAPONS perk on each rebuild; while true, GetWeaponAttackSpeed
        /// returns the cached slowest weapon's speed for every weapon.
        /// </summary>
        public bool AllWeaponUsesAttackSpeedOfTheSlowestWeapon =>
            _allWeaponUsesAttackSpeedOfTheSlowestWeapon;

        /// <summary>
        /// Weapon with the largest real attack interval found during the last rebuild in which the
        /// synergize perk was active.
        /// </summary>
        private InstancedItem _slowestWeaponCached;

        /// <summary>
        /// Carry for the fractional gold share in ConvertGoldToMaxHp, so repeated small conversions
        /// add up.
        /// </summary>
        private float _goldConvertToHpFractional;

        /// <summary>
        /// Carry for fractional HP produced by gold conversion; only whole points reach AddMaxHp.
        /// </summary>
        private float _maxHpFractional;
        /// <summary>
        /// Meta currency gained this run; the persistent balance itself is kept by DataManager.
        /// </summary>
        private int _metaCurrencyInRun;

        /// <summary>
        /// Time.time of the most recent dodge.
        /// </summary>
        private float _dodgeTime;

        private int _dodgeCountPerFloor;

        /// <summary>
        /// Items loaded through LoadWeapon with emit set; kill counts are credited only to these,
        /// and WeaponCount reads their number.
        /// </summary>
        private List<InstancedItem> _instancedWeapons = new List<InstancedItem>();

        /// <summary>
        /// Weapon player components to shut down and destroy on clear; also searched for shield
        /// blocks, procs and gold drops.
        /// </summary>
        private List<ItemPlayerBase> _weaponPlayers = new List<ItemPlayerBase>();

        /// <summary>
        /// Effect types enabled by the last rebuild, kept so the next rebuild can disable them
        /// before enabling the new set.
        /// </summary>
        private List<EffectEveryFloorType> _effectEveryFloorTypeCurrent = new List<EffectEveryFloorType>();
        
        /// <summary>
        /// Remaining shield pool, consumed before health in AddDamage and refilled to
        /// MaxShieldValue by a normal rebuild.
        /// </summary>
        private float _currentShield;
        /// <summary>
        /// Raised only while GetRealCharacterStat rebuilds, so that rebuild leaves the shield
        /// values alone.
        /// </summary>
        private bool isNotRebuildShield;
        public List<ItemPlayerBase> WeaponPlayers => _weaponPlayers;

        private float _maxShield;

        /// <summary>
        /// A shield exists only when the rebuilt ShieldPlayer stat gave a positive maximum.
        /// </summary>
        public bool HaveShield => _maxShield > 0f;
        public float CurrentShieldValue => _currentShield;

        public float MaxShieldValue
        {
            get => _maxShield;
            set => _maxShield = value;
        }

        /// <summary>
        /// Cleared when the shield pool is emptied by a hit.
        /// </summary>
        public bool SetShieldVFX { get; set; }

        /// <summary>
        /// Fetched with GetComponent on each access, like CharacterAnimator.
        /// </summary>
        public Character Character => weaponParentTransform.GetComponent<Character>();

        /// <summary>
        /// Shares its backing field with IsReviving.
        /// </summary>
        public bool IsHeroReviving
        {
            get => _isReviving;
            set => _isReviving = value;
        }

        private bool _isHeroReviving;

        /// <summary>
        /// The service fields below are resolved from CoreLifetimeScope.SharedContainer in Awake,
        /// except the shop and temporary inventory, which ImportSaveProgress resolves.
        /// </summary>
        private ILevelSpawner _levelSpawner;

        private IStageController _stageController;

        private ISoundPlayer _soundPlayer;

        private IDamageNumberProvider _damageNumberProvider;

        private ICursorManager _cursorManager;

        /// <summary>
        /// Resolved on demand in ImportSaveProgress to reset the shop display after loading.
        /// </summary>
        private IShopItem3DProvider _shopItem3DProvider;

        private IInventoryTemporary _inventoryTemporary;

        private IInventoryManager _inventoryManager;

        private IImpactSpawner _impactSpawner;

        private IMarkedEnemyManager _markedEnemyManager;

        private IBonusPowerUpRuntimeProvider _bonusPowerUpRuntimeProvider;

        private IInventoryCombiner _inventoryCombiner;

        private IStartAreaManager _startAreaManager;

        /// <summary>
        /// Seeded once in Awake and used only for the extra-gold rolls in UpdateKillStatistic.
        /// </summary>
        private URandom random;
        
        /// <summary>
        /// Found in the scene in Awake; the scene must contain it, because GameConfig and the run
        /// events come from it.
        /// </summary>
        private TAGameManager gameManager;

        private CollectorManager collectorManager;

        private Hero _hero;

        private GameConfig _gameConfig;

        /// <summary>
        /// Hit cooldown set after each hit and counted down in Update during combat or victory;
        /// AddDamage ignores hits while it is positive.
        /// </summary>
        private float _heroInvulnerableTimer;

        /// <summary>
        /// Set only by the first instance to run Awake.
        /// </summary>
        public static CharacterManager Instance;

        /// <summary>
        /// Levels gained on the current floor, used for the no-level-up collector event and reset
        /// at floor end.
        /// </summary>
        private int _levedUpCount = 0;

        /// <summary>
        /// Counts only weapons loaded with emit, so auto-equipped perk weapons are not included.
        /// </summary>
        private int WeaponCount => _instancedWeapons.Count;

        public float DodgeTime => _dodgeTime;

        public int DodgeCountPerFloor => _dodgeCountPerFloor;

        public bool IsMovementLocked
        {
            get => _isMovementLocked;
            set => _isMovementLocked = value;
        }

        public bool IsActionLocked
        {
            get => _isActionLocked;
            set => _isActionLocked = value;
        }

        /// <summary>
        /// True only when the input singleton exists and reports its input as stopped.
        /// </summary>
        public bool StopInput => UIGetInputRewired.Instance != null && UIGetInputRewired.Instance.StopInput;

        public bool IsCharacterInitialized => _characterInitialized;

        /// <summary>
        /// Replaces the transform that the animator, Character and revive lookups use; the cached
        /// movement and mounting components stay as they were.
        /// </summary>
        public void UpdateTargetTransform(Transform tf)
        {
            weaponParentTransform = tf;
        }

        public CharacterStatScalingConfig StatScalingConfig => statScalingConfig;

        /// <summary>
        /// Set at the end of HandleCharacterLoaded and cleared by HandleRunEnd; Update and
        /// RestoreHealthpoint do nothing while it is false.
        /// </summary>
        private bool _characterInitialized = false;

        public event Action eventInventoryPointsUpdated;

        public event Action eventExperienceUpdated;

        public event Action eventCharacterLoaded;

        public event Action eventCharacterLevelUpdated;

        /// <summary>
        /// Awake subscribes UpdateHealth, so every raise of this event also clamps health to the
        /// maximum.
        /// </summary>
        public event Action eventCharacterHealthUpdated;

        public event Action eventShieldUpdated;

        public event Action eventCharacterBonusRuntimeUpdate;

        /// <summary>
        /// Raised from UpdateHitStatistic with the tracker's leech total; Awake subscribes the
        /// FlinchGold payout and the lifesteal collector report.
        /// </summary>
        public event Action<int> eventCharacterLifeLeech;

        /// <summary>
        /// Carries the source and the whole-point health gain actually applied, not the requested
        /// amount.
        /// </summary>
        public event Action<HealthRestorationSource, int> eventCharacterHealed;

        /// <summary>
        /// Carries the floored damage left after nullify and block checks, including any part the
        /// shield pool absorbed.
        /// </summary>
        public event Action<int> eventCharacterHealthReduced;

        public event Action eventCharacterRevived;

        /// <summary>
        /// Carries the new gold balance, not the amount that changed.
        /// </summary>
        public event Action<int> eventCharacterGoldUpdated;

        public event Action<int> eventCharacterMetaCurrencyUpdated;

        public event Action OnPlayFeedbackMetaCurrencyUpdated;

        public event Action eventCharacterDodged;

        public event Action eventCharacterDie;

        public event Action eventControlModeUpdated;

        public event Action<InstancedItem> eventWeaponLoaded;

        public event Action eventWeaponsCleared;

        public event Action<CharacterStat> eventCharacterStatUpdated;

        private bool _hasDashedOnFloor = false;
        private bool _handledEndLevel;
        private bool _sentCollectorEndLevelEvent;

        private float health;

        private float _regeneratedHealth;

        /// <summary>
        /// Starting value before Awake copies the configured base attract distance.
        /// </summary>
        private float attractDistanceBase = 0.1f;

        /// <summary>
        /// Charges that each cancel a whole hit; refilled from the stat on each level load.
        /// </summary>
        private int _attackNullifyCount;

        /// <summary>
        /// Max health added outside the stat sheet: one per level, plus gold conversions, minus HP
        /// paid in shops. MaxHealth adds it to the base and vitality.
        /// </summary>
        private int _bonusHealth;

        /// <summary>
        /// Progress toward the next level; level-ups subtract the requirement, so it resets below
        /// the threshold rather than growing for the whole run.
        /// </summary>
        private double experience;

        /// <summary>
        /// One entry per level gained (or granted by IncreaseInventoryPoints), holding that level's
        /// inventory points; InventoryPointCount adds them up with the landmark bonus.
        /// </summary>
        private List<int> inventoryPoints = new List<int>();

        private int _bonusInventoryPoint;

        private int gold;

        /// <summary>
        /// Fractional gold carried between AddGold calls.
        /// </summary>
        private float goldFractional;

        private int characterLevel = 1;

        private CharacterControlMode _controlMode;

        /// <summary>
        /// Backing field for BlankStatMod, created on first use.
        /// </summary>
        private CharacterStatMod _blankStatMod;

        /// <summary>
        /// Pending level milestones that grant bonus inventory points; each entry is removed once
        /// its level is reached.
        /// </summary>
        private List<LevelLandMark> levelLandmark = new List<LevelLandMark>();

        /// <summary>
        /// Kills per status effect accumulated while a kill-count-with-status resolver is equipped;
        /// Blind is never stored here.
        /// </summary>
        private Dictionary<StatusEffectID, int> _killCountWithStatusData = new Dictionary<StatusEffectID, int>();

        /// <summary>
        /// Resolvers that both modify the character stat and do so dynamically, gathered in
        /// RebuildStat and evaluated again on every ResolveDynamic call.
        /// </summary>
        private List<DynamicPowerUpResolverBase> _resolverCacheMCSD = new List<DynamicPowerUpResolverBase>();

        /// <summary>
        /// Behaviour routines of enemy-in-domain resolvers, notified by UpdateDomainStatistics.
        /// </summary>
        private List<ItemBehaviorRoutine> _itemBehaviorRoutineDomainCache = new List<ItemBehaviorRoutine>();

        /// <summary>
        /// Routines of the below-1-HP type collected at level start and consulted when a hit drops
        /// health under 1.
        /// </summary>
        private List<ItemBehaviorRoutine> _itemsBehaviorReceiveDamageBelow1HPCache = new List<ItemBehaviorRoutine>();

        /// <summary>
        /// Per-stat values written by ResolveItemDynamicPowerUp for conversions and ratio-scaled
        /// perks, then added by ResolveDynamic.
        /// </summary>
        private Dictionary<PowerUpStatID, float> _resolveDynamicRuntime = new Dictionary<PowerUpStatID, float>();

        /// <summary>
        /// Sum of adjacent-item ShieldPlayer resolvers collected during the last rebuild, converted
        /// through the config table.
        /// </summary>
        private float shieldBouns;

        /// <summary>
        /// Binds the singleton, the shared services and all event handlers, then restores the saved
        /// aiming mode and camera-shake settings.
        /// </summary>
        private void Awake()
        {
            // Only the first instance becomes the singleton; later instances still subscribe to
            // everything.
            if (Instance == null)
            {
                Instance = this;
            }

            // Built once per manager; InitCharacterData and Reset clear its state for each run.
            _tagBonusProvider = new TagBonusProvider(tagManifest);
            
            // Both lookups search the whole scene; the game manager must be present because the
            // next lines read its config and subscribe to its events.
            gameManager = FindObjectOfType<TAGameManager>();
            collectorManager = FindObjectOfType<CollectorManager>();
            
            _gameConfig = gameManager.GameConfig;

            // Gives this manager its own random stream for gold-drop rolls, apart from
            // UnityEngine.Random.
            random = URandom.CreateSeeded();

            // Loaded from Resources, replacing whatever was set in the inspector.
            weaponSplineShapeManifest = Resources.Load<WeaponSplineShapeManifest>("Manifests/WeaponSplineShapeManifest");

            // Both trackers must be on the same GameObject; elite kills, damage, gold and
            // lifesteal all go through them.
            _dpsTracker = GetComponent<DPSTracker>();
            _lifeStealTracker = GetComponent<LifeStealTracker>();
            _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

            attractDistanceBase = _gameConfig.attractDistanceBase;

            // Created without a parent so it is not tied to any hero instance.
            weaponSplineContainerTransform = new GameObject("WeaponSplineContainer").transform;

            // Any inventory change triggers a full stat rebuild.
            inventoryGrid.OnGridUpdated += RebuildStat;

            // Self-subscriptions: health clamping, lifesteal gold, dodge handling, and collector
            // reports for healing, damage, gold and lifesteal.
            eventCharacterHealthUpdated += UpdateHealth;
            eventCharacterLifeLeech += BonusGoldLifeLeech;
            eventCharacterDodged += UpdateDodge;
            eventCharacterHealed += ReportCharacterHealedToCollector;
            eventCharacterHealthReduced += ReportCharacterDamagedToCollector;
            eventCharacterGoldUpdated += ReportCharacterGoldToCollector;
            eventCharacterLifeLeech += ReportCharacterLifestealToCollector;
            
            // All services must already be registered in the shared container when Awake runs.
            _damageNumberProvider = CoreLifetimeScope.SharedContainer.Resolve<IDamageNumberProvider>();
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _stageController = CoreLifetimeScope.SharedContainer.Resolve<IStageController>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _impactSpawner = CoreLifetimeScope.SharedContainer.Resolve<IImpactSpawner>();
            _markedEnemyManager = CoreLifetimeScope.SharedContainer.Resolve<IMarkedEnemyManager>();
            _bonusPowerUpRuntimeProvider = CoreLifetimeScope.SharedContainer.Resolve<IBonusPowerUpRuntimeProvider>();
            _inventoryCombiner = CoreLifetimeScope.SharedContainer.Resolve<IInventoryCombiner>();
            _startAreaManager = CoreLifetimeScope.SharedContainer.Resolve<IStartAreaManager>();

            // Elite kills reported by the DPS tracker are forwarded to every item routine.
            _dpsTracker.eventEliteKilled += HandleEliteKilled;

            // Level lifecycle: load refreshes per-floor stats, start resets counters, end sends
            // collector results.
            _levelSpawner.eventLoadLevel += HandleLoadLevel;
            _levelSpawner.eventStartLevel += HandleStartLevel;
            _levelSpawner.eventEndLevel += HandleEndLevel;
            // Returning to the main menu outside a game reuses HandleRunEnd.
            gameManager.OnCharacterLoaded += HandleCharacterLoaded;
            gameManager.OnRunStart += HandleRunStart;
            gameManager.OnRunEnd += HandleRunEnd;
            gameManager.OnGoToMainMenuFromNonGame += HandleRunEnd;
            gameManager.OnFinalVictory += HandleFinalVictory;

            // Clears any landmarks; the character is not yet initialized here, so none are
            // created.
            CreateLevelLandmark();

            // Entering inventory management shuts down actions and destroys weapon players before
            // item routines are told about the screen.
            GameStateMachine.Instance.onStateEnter += (stateID) =>
            {
                if (stateID == StateID.InventoryManagement)
                {
                    ShutdownAllActions();
                    ClearWeaponPlayers();
                    TriggerEnterInventoryManagementBehaviour();
                }

                // Victory and game over make the hero permanently immune; _hero must be loaded for
                // this.
                if (stateID == StateID.Victory || stateID == StateID.GameOver)
                {
                    _hero.PermanentImmunity = true;
                }
            };

            // Only leaving inventory management clears permanent immunity.
            GameStateMachine.Instance.onStateExit += (fromStateID, stateID) =>
            {
                if (fromStateID == StateID.InventoryManagement)
                {
                    _hero.PermanentImmunity = false;
                }
            };
            
            // The handler is registered before the saved value is written below, so that write can
            // reach OnAimingModeChange.
            _aimingMode.Changed.Register(OnAimingModeChange);
            if (PlayerPrefs.HasKey("AimingMode"))
            {
                int modeValue = PlayerPrefs.GetInt("AimingMode");
                // A stored mode outside the enum's range wraps around instead of failing.
                int mode = modeValue % Enum.GetValues(typeof(CharacterControlMode)).Length;
                _controlMode = (CharacterControlMode)mode;
                _aimingMode.Value = mode;
            }
            else
            {
                // Without a saved mode, the regular mode is used and mirrored into the variable.
                _controlMode = CharacterControlMode.Regular;
                _aimingMode.Value = (int)_controlMode;
            }
            
            // Registered before the saved value is written, mirroring the aiming mode setup.
            _cameraShake.Changed.Register(OnCameraShakeChange);
            if (PlayerPrefs.HasKey("CameraShake"))
            {
                int cameraShakeValue = PlayerPrefs.GetInt("CameraShake");
                _cameraShake.Value = cameraShakeValue;
            }
            else
            {
                // With no saved setting, camera shake starts on and the default is saved.
                _cameraShake.Value = 1;
                PlayerPrefs.SetInt("CameraShake", 1);
            }
        }

        /// <summary>
        /// Counts the dodge, stamps its time, and runs item OnDodge routines.
        /// </summary>
        private void UpdateDodge()
        {
            // Reset by HandleStartLevel, HandleEndLevel and Reset; exposed as DodgeCountPerFloor.
            _dodgeCountPerFloor++;
            _dodgeTime = Time.time;

            // Every behaviour of every equipped item gets OnDodge, with this manager passed as
            // both context arguments.
            foreach (var instancedItem in inventoryGrid.AllInstancedItems())
            {
                if (instancedItem.ItemData.behaviourRoutines != null && instancedItem.ItemData.behaviourRoutines.Count > 0)
                {
                    foreach (var behaviour in instancedItem.ItemData.behaviourRoutines)
                    {
                        behaviour.OnDodge(this, this, instancedItem);
                    }
                }
            }

            collectorManager.ProcessEvent(new CollectorEvent()
            {
                eventType = CollectorEventType.DODGED,
                value = 1
            });
        }

        /// <summary>
        /// Forwards the number of elites killed to each behaviour of each equipped item.
        /// </summary>
        private void HandleEliteKilled(int count)
        {
            foreach (var instancedItem in inventoryGrid.AllInstancedItems())
            {
                if (instancedItem.ItemData.behaviourRoutines != null &&
                    instancedItem.ItemData.behaviourRoutines.Count > 0)
                {
                    foreach (var behaviour in instancedItem.ItemData.behaviourRoutines)
                    {
                        behaviour.OnEliteKilled(this, this, instancedItem, count);
                    }
                }
            }
        }

                /// <summary>
        /// Reads the character perks: the ones of type PowerupBonus are added in the _characterStatMod object
        /// and the ones of type CharacterStat are added in the _characterStat object together with the powerups
        /// coming from the character data
        /// </summary>
        /// <param name="data">The character data to read the perks from</param>
        private void InitCharacterData(CharacterData data)
        {
            // Rebuilds the starting state for a run: stats are cloned from the character data so
            // later changes leave the data asset untouched.
            _tagBonusProvider.Clear();

            _characterStat = data.stat.Clone();

            // The clone reads runtime bonuses from the shared provider, which UpdateBonusTable
            // later fills.
            _characterStat.SetBonusProvider(_bonusPowerUpRuntimeProvider);

            // A fresh modifier set each init, so POWERUP_BONUS perks from a previous character do
            // not carry over.
            _characterStatMod = new CharacterStatMod();

            // Both powerup lists start empty; the perks below refill the stacked one.
            _stackedBonuses.Clear();
            _temporalPowerups.Clear();

            _resolveDynamicRuntime.Clear();

            // STAT_POWERUP perks go to the stacked list and are not added to the stat here, so the
            // health filled below does not include them until RebuildStat runs.
            foreach (var perk in data.perks)
            {
                if (perk.perkType == CharacterPerk.PerkType.STAT_POWERUP)
                {
                    _stackedBonuses.Add(new Powerup
                    {
                        powerupStatID = perk.powerupStatID,
                        value = perk.value
                    });
                }
                else if (perk.perkType == CharacterPerk.PerkType.POWERUP_BONUS)
                {
                    _characterStatMod.Add(perk.powerupStatID, perk.value);
                }
            }

            // Health is filled after post-processing so MaxHealth already includes perk effects.
            PostProcessCharacterStat(_characterStat, data, null);

            // Starts the run at full health of the post-processed stat.
            health = MaxHealth;
            _bonusHealth = 0;
            _attackNullifyCount = 0;
            _heroInvulnerableTimer = 0f;

            experience = 0;
            characterLevel = 1;

            // Starting gold comes from the freshly cloned stat.
            gold = _characterStat.goldStart;
            _metaCurrencyInRun = 0;

            _isHeroDead = false;
        }

        /// <summary>
        /// Loads and initializes the character prefab in the scene.
        /// </summary>
        private void InitializeCharacter()
        {
            // Read from the game manager singleton rather than the cached field.
            _characterData = TAGameManager.Instance.CurrentCharacterData;

            InitCharacterData(_characterData);

            weaponParentTransform = gameManager.HeroTransform;

            // The hero object must carry all four components; they are cached until HandleRunEnd
            // drops them.
            _heroMovement = weaponParentTransform.GetComponent<HeroMovement>();
            _mountingManager = weaponParentTransform.GetComponent<MountingManager>();
            _anchoringManager = weaponParentTransform.GetComponent<AnchoringManager>();
            _hero = weaponParentTransform.GetComponent<Hero>();
            // The curves are set before Initialize so the hero is created with them.
            _hero.SetImmunityAnimationCurve = immunityVFXAnimationCurve;
            _hero.SetImmunityFlickerAnimationCurve = immunityFlickerAnimationCurve;
            _hero.Initialize(immuneTotalTime, flickerColor);

            //weapon container for some weapon using transform parenting for attacking
            var weaponContainer = _hero.transform.Find("WeaponContainer");
            // The explicit bool cast uses Unity's destroyed-object check.
            if ((bool)weaponContainer)
            {
                _weaponContainerTransform = weaponContainer;
            }
            else
            {
                // When the hero has no container, one is created and parented under it.
                var weaponContainerObject = new GameObject("WeaponContainer");
                _weaponContainerTransform = weaponContainerObject.transform;
                _weaponContainerTransform.SetParent(weaponParentTransform);
            }

            // Reset so weapons parented here spawn at the hero's origin.
            _weaponContainerTransform.localPosition = Vector3.zero;
            _weaponContainerTransform.localRotation = Quaternion.identity;

            // Unsubscribing first keeps a reload of the same hero from adding the handler twice.
            _heroMovement.OnMovement -= OnCharacterMovement;
            _heroMovement.OnMovement += OnCharacterMovement;

            // A movement stat change refreshes health and runtime bonus listeners.
            _heroMovement.OnChangedStatMovement -= EmitCharacterHealthUpdate;
            _heroMovement.OnChangedStatMovement += EmitCharacterHealthUpdate;
            _heroMovement.OnChangedStatMovement -= EmitCharacterBonusRuntimeUpdate;
            _heroMovement.OnChangedStatMovement += EmitCharacterBonusRuntimeUpdate;

            // Every movement-type action reports movement; only the Dash action also reports
            // progress and end to item routines.
            foreach (var chAction in characterActions)
            {
                if (chAction.action is IMovementUpdate)
                {
                    var moveUpdateAction = chAction.action as IMovementUpdate;
                    moveUpdateAction.OnMovement -= OnCharacterMovement;
                    moveUpdateAction.OnMovement += OnCharacterMovement;
                    if (chAction.actionID == CharacterActionID.Dash)
                    {
                        moveUpdateAction.OnMovingWithProgress -= InvokeOnDashingItemBehaviors;
                        moveUpdateAction.OnMovingWithProgress += InvokeOnDashingItemBehaviors;
                        moveUpdateAction.OnEnd -= InvokeOnDashEndItemBehaviors;
                        moveUpdateAction.OnEnd += InvokeOnDashEndItemBehaviors;
                    }
                }
            }
            
            // Raised after components and subscriptions are in place.
            eventCharacterLoaded?.Invoke();
        }

        /// <summary>
        /// Resets per-floor counters when a level starts; the gold check runs before anything else
        /// changes.
        /// </summary>
        private void HandleStartLevel()
        {
            if (gold < 10)
                collectorManager.ProcessEvent(new CollectorEvent
                {
                    eventType = CollectorEventType.WAVE_NEW_REACH_WITH_LESS_10_GOLD,
                    value = 1
                });
            // These per-floor counters start fresh for the new floor.
            _takeDamaged = 0;
            _dodgeCountPerFloor = 0;
            _handledEndLevel = false;
            _sentCollectorEndLevelEvent = false;
            // Rebuilds the update, dash and below-1-HP routine caches and calls OnLevelStart on
            // items.
            HandleInstancedItemRoutineOnLevelStart();
            // Per-floor debuffs are dropped at each floor start.
            _debuffManager.ClearPerFloor();
        }

        /// <summary>
        /// Final victory also sends the end-of-floor collector results, guarded by the same
        /// once-per-floor flag.
        /// </summary>
        private void HandleFinalVictory()
        {
            SendEndLevelCollectorEvents();
        }
        
        public void HandleEndLevel()
        {
            // Guards against repeated end-level calls within one floor; HandleStartLevel clears
            // the flag.
            if (_handledEndLevel)
            {
                return;
            }
            
            _handledEndLevel = true;

            // Collector results are computed before the per-floor counters are reset below.
            SendEndLevelCollectorEvents();

            if (_heroHurt)
            {
                countFloorTakeNoDamage = 0;
            }
            else
            {
                // The streak grows by one per clean floor and its new length is reported: three
                // clean floors in a row send 3.
                countFloorTakeNoDamage++;
                collectorManager.ProcessEvent(new CollectorEvent()
                {
                    eventType = CollectorEventType.WAVE_COMPLETED_WITH_X_WAVES_TAKES_NO_DAMAGE,
                    value = countFloorTakeNoDamage
                });
            }

            // Per-floor statistics start fresh for the next floor.
            _damageTakenInFloor = 0f;
            _levedUpCount = 0;
            _movedOnFloor = false;
            _hasDashedOnFloor = false;
            _dodgeCountPerFloor = 0;
            _takeDamaged = 0;

            // Overheal decays by the perk multiplier between floors. With 0.5, 40 becomes 20.
            // Characters without the behaviour lose all overheal.
            if (_characterData.HasOverhealBehavior)
            {
                // The multiplier comes from the DODGE_HEALER perk's value.
                var perkOverHeal = _characterData.perks.Find(x => x.perkType == CharacterPerk.PerkType.DODGE_HEALER);
                _overheal *= perkOverHeal.value;
            }
            else
            {
                _overheal = 0;
            }
            
            // Cached healing multipliers are dropped so the next floor recomputes them.
            _healingEffects.Clear();
            _heroHurt = false;
            
            // Every behaviour of every equipped item gets OnLevelEnd.
            foreach (var instancedItem in inventoryGrid.AllInstancedItems())
            {
                if (instancedItem.ItemData.behaviourRoutines != null &&
                    instancedItem.ItemData.behaviourRoutines.Count > 0)
                {
                    foreach (var behaviour in instancedItem.ItemData.behaviourRoutines)
                    {
                        behaviour.OnLevelEnd(instancedItem);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the floor-result collector events, each one only when its condition held for the
        /// whole floor.
        /// </summary>
        private void SendEndLevelCollectorEvents()
        {
            // Collector results are sent once per floor, whether the end comes from HandleEndLevel
            // or from final victory.
            if (_sentCollectorEndLevelEvent)
            {
                return;
            }
            _sentCollectorEndLevelEvent = true;
            
            // Logs the level index for tracing.
            Debug.Log("SendEndLevelCollectorEvents " + _levelSpawner.CurrentLevel);
            
            //Walk through all waves without getting damaged
            if (_damageTakenInFloor <= Mathf.Epsilon)
            {
                collectorManager.ProcessEvent(new CollectorEvent()
                {
                    eventType = CollectorEventType.WAVE_COMPLETED_WITHOUT_TAKING_DAMAGE,
                    value = 1
                });
            }

            //Walk through all waves without moving
            if (!_movedOnFloor)
            {
                collectorManager.ProcessEvent(new CollectorEvent()
                {
                    eventType = CollectorEventType.WAVE_COMPLETED_WITHOUT_MOVING,
                    value = 1
                });
            }

            //Walk through all waves without dashing
            if (!_hasDashedOnFloor)
            {
                collectorManager.ProcessEvent(new CollectorEvent()
                {
                    eventType = CollectorEventType.WAVE_COMPLETED_WITHOUT_DASHING,
                    value = 1
                });
            }

            //Walk through all waves without level up
            if (_levedUpCount == 0)
            {
                collectorManager.ProcessEvent(new CollectorEvent()
                {
                    eventType = CollectorEventType.WAVE_COMPLETED_WITHOUT_LEVELING,
                    value = 1
                });
            }

            //Walk through all waves when HP less than 50%
            if (health < MaxHealth / 2)
            {
                collectorManager.ProcessEvent(new CollectorEvent()
                {
                    eventType = CollectorEventType.WAVE_COMPLETED_WITH_LESS_THAN_50PERCENT_HP,
                    value = 1
                });
            }

            //Walk through all waves without any weapon
            if (inventoryGrid != null && inventoryGrid.WeaponCount == 0)
            {
                collectorManager.ProcessEvent(new CollectorEvent()
                {
                    eventType = CollectorEventType.WAVE_COMPLETED_WITHOUT_WEAPON,
                    value = 1
                });
            }
        }
        
        /// <summary>
        /// Import the level setup updates (e.g. exp)
        /// </summary>
        private void HandleLoadLevel()
        {
            // Per-floor healing passes through the regen-forbid check but still adds to overheal.
            if (_characterStat != null && _characterStat.healthGainPerFloor > 0f)
            {
                // Heals without sound and without a number, with the regeneration bonus source;
                // that source does not raise the overheal collector event.
                RestoreHealthpoint(_characterStat.healthGainPerFloor, false, false,
                    HealthRestorationSource.FromHealthRegenerationBonus);
            }

            // Set when a stacked bonus is added so the rebuild runs once at the end.
            bool statRebuildNeeded = false;

            // Vitality gained per floor becomes a permanent stacked bonus, so it accumulates
            // across floors.
            if (_characterStat != null && _characterStat.vitalityGainPerFloor > 0f)
            {
                _stackedBonuses.Add(new Powerup()
                {
                    powerupStatID = PowerUpStatID.Vitality,
                    value = _characterStat.vitalityGainPerFloor
                });
                statRebuildNeeded = true;
            }

            // Nullify charges are refilled from the stat each load; unused ones do not add up.
            if (_characterStat != null)
            {
                _attackNullifyCount = _characterStat.attackNullifyCount;
            }

            // Temporary powerups lose one floor each time a level loads. Entries at 1 or less are
            // removed here rather than dropping to 0.
            for (int n = _temporalPowerups.Count - 1; n >= 0; n--)
            {
                if (_temporalPowerups[n].duration <= 1)
                {
                    _temporalPowerups.RemoveAt(n);
                }
                else
                {
                    var tp = _temporalPowerups[n];
                    tp.duration--;
                    _temporalPowerups[n] = tp;
                }
            }

            // Rebuilds only when vitality was stacked; otherwise the stat stays as it is.
            if (statRebuildNeeded)
            {
                RebuildStat();
            }

            // Read from the level data on every load; Reset restores 1.
            _levelExpModifier = _levelSpawner.CurrentLevelData.expMultiplier;
            Debug.Log("_levelExpModifier = " + _levelExpModifier + " lvl " + _levelSpawner.CurrentLevel);
        }

        /// <summary>
        /// Rebuilds the character stats used in-run by adding all the perks, powerups stacked during the current
        /// run, items powerups up to secondary powerup up.
        /// Computes perks of type PowerupBonus (scaled powerups)
        /// </summary>
        public void RebuildStat()
        {
            // Order matters. The base is copied first, then stacked bonuses, item powerups, tag
            // set bonuses, perk and dynamic post-processing, shield conversion, and runtime
            // bonuses.
            _characterStat.CopyStats(_characterData.stat);

            // Stacked bonuses use the character's modifier set, so POWERUP_BONUS perks scale them.
            foreach (var powerup in _stackedBonuses)
            {
                _characterStat.AddPowerup(powerup, _characterStatMod);
            }

            // The item set may have changed, so cached healing multipliers are dropped.
            _healingEffects.Clear();
            // Collects effect types enabled by the items of this build.
            var effectEveryFloorTypeNew = new List<EffectEveryFloorType>();

            // GetRealCharacterStat rebuilds with this flag set so the current and max shield keep
            // their values.
            if (!isNotRebuildShield)
            {
                _currentShield = 0;
            }

            // These flags are re-derived from the resolvers found in the loop below.
            CheckKillCountByStatus = false;
            CheckKillCount = false;
            CheckEnemiesInDomain = false;
            // The runtime resolver table is rebuilt from scratch for the current items.
            _bonusPowerUpRuntimeProvider.DynamicResolverRunTime.Clear();
            _resolverCacheMCSD.Clear();
            // Fixed stats are refilled by the post-processing hook.
            _fixedStats.Clear();
            _itemBehaviorRoutineDomainCache.Clear();
            
            if (!isNotRebuildShield)
            {
                MaxShieldValue = 0;
            }

            // While items are being combined, tier raises from resolvers are skipped and every
            // placed item is refreshed.
            bool isItemsCombining = _inventoryCombiner.IsCombining();
            
            // Stays false unless an equipped item carries the crit-chance converter resolver.
            AllowSuperCrit = false;
            foreach (var placedItem in inventoryGrid.AllPlacedItems())
            {
                // Returns the item's static powerups, dynamic resolvers and tier powerups as
                // affected by the grid.
                inventoryGrid.GetItemPowerUps(placedItem.InstancedItem, out var itemPowerUps, out var dynamicPowerUps, out var powerupListFromTiers);

                // Stored before the lookups below, which read it.
                placedItem.InstancedItem.DynamicPowerUps = dynamicPowerUps;

                //Determine current level of this item
                ItemRarity prevTier = placedItem.InstancedItem.Rarity;

                // Only the first up-tier resolver on the item is used.
                var upTierResolver = placedItem.InstancedItem.DynamicPowerUps.Find(dyn => dyn.dynamicPowerUpResolver is DynamicUpTierResolver);
                DynamicUpTierResolver upTierResolve = upTierResolver.dynamicPowerUpResolver as DynamicUpTierResolver;
                if (upTierResolve != null && isItemsCombining == false)
                {
                    // The modifier is assigned from the base rarity, not added, so repeated
                    // rebuilds do not stack it.
                    placedItem.InstancedItem.TierModifier = upTierResolve.GetModifier(placedItem.InstancedItem.BaseRarity);
                }
                else
                {
                    placedItem.InstancedItem.TierModifier = 0;
                }

                // While combining, every placed item is refreshed regardless of tier changes.
                if (isItemsCombining)
                {
                    inventoryGrid.RefreshPlacedItem(placedItem);
                }

                // Each flag turns on if any resolver of its kind is present on any placed item.
                foreach (var dynamicPowerUp in placedItem.InstancedItem.DynamicPowerUps)
                {
                    if (dynamicPowerUp.dynamicPowerUpResolver is DynamicKillCountWithStatus)
                    {
                        CheckKillCountByStatus = true;
                    }

                    if (dynamicPowerUp.dynamicPowerUpResolver is DynamicKillCountBannerOfHeavenResolver)
                    {
                        CheckKillCount = true;
                    }
                    
                    if (dynamicPowerUp.dynamicPowerUpResolver is DynamicMaatScaleCritChanceConverter)
                    {
                        AllowSuperCrit = true;
                    }
                    
                    if (dynamicPowerUp.dynamicPowerUpResolver is DynamicEnemyInDomainCount domainCountResolver)
                    {
                        CheckEnemiesInDomain = true;
                        _itemBehaviorRoutineDomainCache.Add(domainCountResolver.ItemBehaviorRoutine);
                    }

                    if (dynamicPowerUp.dynamicPowerUpResolver.resolverRuntime)
                    {
                        // One runtime resolver per item: a second one replaces the first instead of throwing.
                        _bonusPowerUpRuntimeProvider.DynamicResolverRunTime[placedItem.InstancedItem] =
                            dynamicPowerUp.dynamicPowerUpResolver;
                    }

                    if (dynamicPowerUp.dynamicPowerUpResolver.ModifyCharacterStat &&
                        dynamicPowerUp.dynamicPowerUpResolver.ModifyCharacterStatDynamically)
                    {
                        _resolverCacheMCSD.Add(dynamicPowerUp);
                    }
                }

                // A changed tier refreshes the item's grid display.
                if (prevTier != placedItem.InstancedItem.Rarity)
                {
                    inventoryGrid.RefreshPlacedItem(placedItem);
                }

                // Tier powerups and base powerups are merged per stat before being added, so
                // duplicate IDs combine.
                powerupListFromTiers.AddRange(placedItem.ItemData.powerups);
                var mergedList = RGUtility.MergePowerUps(powerupListFromTiers);

                // Effect types are deduplicated across items before being enabled.
                inventoryGrid.GetEffectEveryFloor(placedItem.InstancedItem, out var effectEveryFloorType);

                foreach (var efec in effectEveryFloorType)
                {
                    if (!effectEveryFloorTypeNew.Contains(efec))
                    {
                        effectEveryFloorTypeNew.Add(efec);
                    }
                }

                // Item powerups are scaled by the character's modifier set, like stacked bonuses.
                foreach (var powerup in mergedList)
                {
                    _characterStat.AddPowerup(powerup, _characterStatMod);
                }
            }

            // Tag set bonuses are recomputed from all items, then applied onto the stat.
            _tagBonusProvider.UpdateBonus(inventoryGrid.AllInstancedItems());

            _tagBonusProvider.ApplyBonus(_characterData, _characterStat, _characterStatMod,
                out int setBonusCount);
            
            //Collector
            collectorManager.ProcessEvent(new CollectorEvent()
            {
                eventType = CollectorEventType.CREATE_X_SETBONUS,
                value = setBonusCount
            });
            
            // The slowest weapon is the one with the largest interval, since a higher value means
            // a slower attack.
            _allWeaponUsesAttackSpeedOfTheSlowestWeapon = _characterData.perks.Any(perk =>
                perk.perkType == CharacterPerk.PerkType.SYNERGIZE_WEAPONS);
            // Starts at 0 so the first weapon examined becomes the slowest.
            float attackSpeedSlowestCached = 0f;

            // Reset each rebuild; the hook below adds adjacent shield values into it.
            shieldBouns = 0f;
            // The hook runs after passives and before the convert and nullify perks, so item
            // dynamic powerups are included in those final steps.
            PostProcessCharacterStat(_characterStat, _characterData, () =>
            {
                // This hook runs in PostProcessCharacterStat after the perks and passives and
                // before the convert and nullify perks.
                foreach (var unresolvedItem in inventoryGrid.AllInstancedItems())
                {
                    foreach (var dynamicPowerup in unresolvedItem.ItemData.dynamicPowerups)
                    {
                        // Build mode makes ratio-scaled dynamics read only base stats.
                        var value = SolveDynamicPowerup(dynamicPowerup.dynamicStatID, dynamicPowerup, _characterStat, true);
                        var ppup = new Powerup()
                        {
                            powerupStatID = dynamicPowerup.powerupStatID,
                            value = dynamicPowerup.value * value
                        };
                        // Item-data dynamic powerups are added unscaled by perk modifiers.
                        _characterStat.AddPowerup(ppup, BlankStatMod);
                    }

                    // Resolvers that are neither fixed nor static character-stat modifiers are
                    // skipped here.
                    foreach (var dyc in unresolvedItem.DynamicPowerUps)
                    {
                        if (dyc.dynamicPowerUpResolver.FixedCharacterStat)
                        {
                            // Fixed stats replace the computed value at read time, as
                            // GetWeaponCritChance does for crit chance.
                            var resolvedValue = dyc.dynamicPowerUpResolver.ResolveCharacterStat(
                                this,
                                this,
                                dyc.affectedInstancedItem,
                                dyc.sourceInstancedItem
                            );

                            // The last resolved value for a stat replaces any earlier one.
                            if (_fixedStats.TryGetValue(dyc.dynamicPowerUpResolver.powerupStatID, out var v))
                            {
                                _fixedStats[dyc.dynamicPowerUpResolver.powerupStatID] = resolvedValue;
                            }
                            else
                            {
                                _fixedStats.Add(dyc.dynamicPowerUpResolver.powerupStatID, resolvedValue);
                            }
                        }
                        else if (dyc.dynamicPowerUpResolver.ModifyCharacterStat &&
                                 dyc.dynamicPowerUpResolver.ModifyCharacterStatDynamically == false)
                        {
                            if (dyc.dynamicPowerUpResolver is DynamicGetAdjacentPowerUpOfItem adjacentPowerUp
                                && adjacentPowerUp.powerupStatID == PowerUpStatID.ShieldPlayer)
                            {
                                // Adjacent ShieldPlayer values are summed here and converted once
                                // after post-processing, instead of being added one by one.
                                shieldBouns += dyc.dynamicPowerUpResolver.ResolveCharacterStat(
                                    this,
                                    this,
                                    dyc.affectedInstancedItem,
                                    dyc.sourceInstancedItem);
                            }
                            else
                            {
                                var ppup = new Powerup()
                                {
                                    powerupStatID = dyc.dynamicPowerUpResolver.powerupStatID,
                                    value = dyc.dynamicPowerUpResolver.ResolveCharacterStat(
                                        this,
                                        this,
                                        dyc.affectedInstancedItem,
                                        dyc.sourceInstancedItem)
                                };
                                // Other static resolvers are added with the character's modifier
                                // set.
                                _characterStat.AddPowerup(ppup, _characterStatMod);
                            }
                        }
                    }

                    // Per-kill bonuses are recomputed for each weapon on every rebuild.
                    if (unresolvedItem.ItemData is InventoryWeaponData wd)
                    {
                        if (wd.useTieredDamageBonusPerKill)
                        {
                            var value = InventoryItemData.GetTieredPerKillCountValue(
                                wd.tieredDamageBonusPerKill,
                                unresolvedItem.Rarity);

                            if (value == null)
                            {
                                // No tier entry matches, so the flat per-kill value is used.
                                unresolvedItem.DamageBonusPerKill = wd.damageBonusPerKill;
                            }
                            else
                            {
                                // Per-kill bonus is the tier value spread across its kill count. A
                                // value of 5 over 10 kills gives 0.5 per kill.
                                unresolvedItem.DamageBonusPerKill = value.value / value.killCount;
                            }
                        }
                        else if (wd.damageBonusPerKill != 0)
                        {
                            // A flat per-kill value applies when tiered values are off.
                            unresolvedItem.DamageBonusPerKill = wd.damageBonusPerKill;
                        }
                        else
                        {
                            // Item not set per kill bonus manually either through
                            // "useTieredDamageBonusPerKill" or "damageBonusPerKill",
                            // then we'll look for Perk PerkType.DamagePerItemKill "categories"
                            // and if one of them is a tag of the item
                            // add it up to the "unresolvedItem.DamageBonusPerKill".
                            var v = 0f;
                            // Each DamagePerItemKill perk adds its value once if any of its
                            // categories is a tag on the item. Two matching perks of 0.2 and 0.3
                            // give 0.5.
                            foreach (var p in _characterData.perks)
                            {
                                if (p.perkType == CharacterPerk.PerkType.DamagePerItemKill)
                                {
                                    var found = false;
                                    foreach (var tag in p.categories)
                                    {
                                        if (unresolvedItem.HasTag(tag))
                                        {
                                            found = true;
                                            break;
                                        }
                                    }

                                    if (found)
                                    {
                                        v += p.value;
                                    }
                                }
                            }

                            unresolvedItem.DamageBonusPerKill = v;

                        }

                        // Attack speed per kill follows the same tiered-or-flat choice; without
                        // either, the previous value is kept.
                        if (wd.useTieredAttackSpeedBonusPerKill)
                        {
                            var value = InventoryItemData.GetTieredPerKillCountValue(
                                wd.tieredAttackSpeedBonusPerKill,
                                unresolvedItem.Rarity);

                            
                            
                            if (value != null)
                            {
                                unresolvedItem.AttackSpeedBonusPerKill = value.value / value.killCount;
                            }
                            else
                            {
                                unresolvedItem.AttackSpeedBonusPerKill = wd.attackSpeedBonusPerKill;
                            }
                        }
                        else if (wd.attackSpeedBonusPerKill != 0)
                        {
                            unresolvedItem.AttackSpeedBonusPerKill = wd.attackSpeedBonusPerKill;
                        }

                        // The real interval here uses the attack speed stat as it stands at this
                        // step of post-processing.
                        if (_allWeaponUsesAttackSpeedOfTheSlowestWeapon)
                        {
                            float speed = GetTieredValue(wd.attackSpeed, unresolvedItem.Rarity, 1f);
                            float realAttackSpeed = _CalculateRealAttackSpeed(wd, unresolvedItem, speed);

                            if (realAttackSpeed > attackSpeedSlowestCached)
                            {
                                attackSpeedSlowestCached = realAttackSpeed;
                                _slowestWeaponCached = unresolvedItem;
                            }
                        }
                    }
                }
            });

            // The summed adjacent shield value is converted through the config table and added as
            // one ShieldPlayer powerup.
            if (shieldBouns > 0 )
            {
                var ppup = new Powerup()
                {
                    powerupStatID = PowerUpStatID.ShieldPlayer,
                    value = FindMatchingShieldValueConvert(shieldBouns),
                };
                _characterStat.AddPowerup(ppup, _characterStatMod);
            }

            // add bonus powerup runtime
            _bonusPowerUpRuntimeProvider.UpdateBonusTable(_characterData, _characterStat, true, inventoryGrid);

            // Scale character size
            float clampedBigger = Bigger;
            if (clampedBigger < 0)
            {
                clampedBigger = 0;
            }

            Vector3 newHeroTransformScale = gameManager.DefaultHeroScale * (1f + clampedBigger / 100f);
            // Scale is capped at the configured multiple of the default scale. Negative Bigger
            // values are treated as zero.
            if (newHeroTransformScale.x / statScalingConfig.heroScaleBiggerLimit >
                gameManager.DefaultHeroScale.x)
            {
                // Example: with limit 2 and Bigger 150, the scale would be 2.5 times the default;
                // 2.5 / 2 exceeds 1, so the scale is capped at 2 times.
                newHeroTransformScale = gameManager.DefaultHeroScale * statScalingConfig.heroScaleBiggerLimit;
            }

            // Applied to the game manager's hero transform every rebuild.
            gameManager.HeroTransform.localScale = newHeroTransformScale;

            // Previously enabled effects are disabled before the new set is enabled.
            ProcessEffectEveryFloor(effectEveryFloorTypeNew);

            _canPayHpToBuyItem = _characterData.perks.Any(perk => perk.perkType == CharacterPerk.PerkType.BUY_WITH_HEALTH);

            _fractionGoldToHp = 0f;
            // Only the first GOLD_TO_HP_CONVERT perk's value is used.
            var idx = _characterData.perks.FindIndex(perk => perk.perkType == CharacterPerk.PerkType.GOLD_TO_HP_CONVERT);
            if (idx != -1)
            {
                _fractionGoldToHp = _characterData.perks[idx].value;
            }
            
            // The max shield is taken from the rebuilt stat, and the current shield is refilled to
            // that maximum.
            if (!isNotRebuildShield)
            {
                MaxShieldValue = _characterStat.GetStatByID(PowerUpStatID.ShieldPlayer);
                _currentShield = MaxShieldValue;
            }

            // Listeners are notified after all values, including the shield, are final.
            eventCharacterHealthUpdated?.Invoke();
            eventCharacterStatUpdated?.Invoke(CharacterStat);
            // Also refreshes the armor and dodge conversion entries before raising the runtime
            // bonus event.
            EmitCharacterBonusRuntimeUpdate();
        }

        /// <summary>
        /// Rebuilds the stats and adds temporary, debuff and cooldown powerups on top. The returned
        /// stat is the live _characterStat, so these additions stay until the next rebuild.
        /// </summary>
        public CharacterStat GetRealCharacterStat()
        {
            // The flag keeps the nested rebuild from resetting or refilling the shield.
            isNotRebuildShield = true;
            RebuildStat();
            // Same object as _characterStat, not a copy.
            CharacterStat fakeStat = _characterStat;
            isNotRebuildShield = false;
            
            // Temporary powerups are scaled by the character's modifier set.
            foreach (var temporalPowerup in _temporalPowerups)
            {
                fakeStat.AddPowerup(temporalPowerup.powerup, _characterStatMod);
            }

            // Active debuff powerups and powerups held during cooldowns are added on top.
            foreach (var powerUp in _debuffManager.PowerupBonusList)
            {
                fakeStat.AddPowerup(powerUp.powerup, _characterStatMod);
            }

            foreach (var debuffDuringCooldown in _debuffManager.DebuffDuringCooldowns)
            {
                fakeStat.AddPowerup(debuffDuringCooldown.powerup, _characterStatMod);
            }

            return fakeStat;
        }

        /// <summary>
        /// Queried to decide whether a level-up needs a rebuild.
        /// </summary>
        public bool RebuildStatEachTimeLevelUp
        {
            get
            {
                // True for perks that depend on inventory cell counts, which change when the level
                // goes up.
                if (_characterData.perks.Any(perk =>
                        perk.dynamicStatID ==
                        DynamicStatID.InventoryPermanentCount
                        || perk.dynamicStatID == DynamicStatID.InventoryCellCount
                        || perk.dynamicStatID == DynamicStatID.InventoryUnlockedEmptyCellCount))
                {
                    return true;
                }

                return false;
            }
        }

		/// <summary>
		/// All effects from the previous build are disabled before the new set is enabled, so an
		/// effect present in both ends up enabled.
		/// </summary>
		private void ProcessEffectEveryFloor(List<EffectEveryFloorType> effectEveryFloorTypeNew)
        {
            // Disabling first means an effect present in both lists ends up enabled.
            foreach (var effectType in _effectEveryFloorTypeCurrent)
            {
                DisableEffectEveryFloor(effectType);    
            }

            foreach (var effectType in effectEveryFloorTypeNew)
            {
                EnableEffectEveryFloor(effectType);
            }

            // The new list becomes the current set for the next rebuild.
            _effectEveryFloorTypeCurrent = effectEveryFloorTypeNew;
        }

        /// <summary>
        /// Only MARK_ENEMY has an effect; other types are ignored.
        /// </summary>
        private void DisableEffectEveryFloor(EffectEveryFloorType effectType)
        {
            switch (effectType)
            {
                case EffectEveryFloorType.MARK_ENEMY:
                {
                    _markedEnemyManager.CanMarkedEnemy = false;
                    break;
                }
                default:
                    break;
            }
        }

        /// <summary>
        /// Mirrors DisableEffectEveryFloor; only MARK_ENEMY is handled.
        /// </summary>
        private void EnableEffectEveryFloor(EffectEveryFloorType effectType)
        {
            switch (effectType)
            {
                case EffectEveryFloorType.MARK_ENEMY:
                {
                    _markedEnemyManager.CanMarkedEnemy = true;
                    break;
                }
                default:
                    break;
            }
        }

				/// <summary>
				/// Shared empty modifier set, so powerups added with it keep their raw value.
				/// </summary>
				private CharacterStatMod BlankStatMod
        {
            get
            {
                if (_blankStatMod == null)
                {
                    _blankStatMod = new CharacterStatMod();
                }

                return _blankStatMod;
            }
        }

        /// <summary>
        /// Perk post-processing. Ratio-scaled dynamic powerups are deferred until all other dynamic
        /// powerups are in, so they scale from a complete value.
        /// </summary>
        private void PostProcessCharacterStat(CharacterStat characterStat, CharacterData characterData, Action beforeFinalProcessingHook)
        {
            // Ratio-scaled perk powerups wait here so they are added after every other dynamic
            // perk.
            List<Powerup> postProcessPowerups = new List<Powerup>();
            foreach (var perk in characterData.perks)
            {
                // Flat powerups from DYNAMIC_STAT_POWERUP perks, added unscaled.
                if (perk.perkType == CharacterPerk.PerkType.DYNAMIC_STAT_POWERUP)
                {
                    characterStat.AddPowerup(new Powerup()
                    {
                        powerupStatID = perk.powerupStatID,
                        value = perk.value,
                    }, BlankStatMod);
                }
                else if (perk.perkType == CharacterPerk.PerkType.DYNAMIC_POWERUP)
                {
                    bool isDP = false;
                    // isDP comes back true only for PowerupRatioScale, which marks the powerup as
                    // delayed.
                    var value = SolveDynamicStat(perk.dynamicStatID, perk, characterStat, out isDP, true);
                    var ppup = new Powerup()
                    {
                        powerupStatID = perk.powerupStatID,
                        value = perk.value * value
                    };
                    if (isDP == false)
                    {
                        characterStat.AddPowerup(ppup, BlankStatMod);
                    }
                    else
                    {
                        postProcessPowerups.Add(ppup);
                    }
                }
            }

            foreach (var ppUp in postProcessPowerups)
            {
                characterStat.AddPowerup(ppUp, BlankStatMod);
            }

            // Without a DataManager, meta passives are skipped.
            if (DataManager.Instance != null)
            {
                foreach (var passive in DataManager.Instance.PassiveUpgrades)
                {
                    // A passive without data is logged and skipped.
                    var passiveData = passiveDataManifest.GetData(passive.passiveID);
                    if (passiveData == null)
                    {
                        Debug.LogWarning("PassiveData Not Found : " + passive.passiveID);
                        continue;
                    }

                    // Only passive levels whose economic entry is a powerup change the stat.
                    var economic = passiveData.GetEconomicPassive(passive.upgradeLevel);

                    if (economic.isPowerup)
                    {
                        characterStat.AddPowerup(economic.powerup, BlankStatMod);
                    }
                }
            }

            // RebuildStat passes the item hook here; InitCharacterData passes null.
            beforeFinalProcessingHook?.Invoke();

            foreach (var perk in characterData.perks)
            {
                if (perk.perkType == CharacterPerk.PerkType.CONVERT_STAT_TO_STAT)
                {
                    if (perk.resolver is DynamicConvertStatToStat conv)
                    {
                        // The conversion is resolved without item context.
                        var value = conv.Resolve(this, this, null, null);
                        var powerup = new Powerup()
                        {
                            powerupStatID = conv.powerupStatID,
                            value = value,
                        };
                        
                        characterStat.AddPowerup(powerup, BlankStatMod);
                        // After converting, the source stat is cleared according to the conversion
                        // ratio.
                        characterStat.SetStatValue(conv.powerUpStatIDToConvert, 0f, BlankStatMod, conv.Ratio);
                    }
                }
            }

            // Nullify runs after all conversions, so a nullified stat ends at zero whatever was
            // converted into it.
            foreach (var perk in characterData.perks)
            {
                if (perk.perkType == CharacterPerk.PerkType.NULLIFY_POWERUP)
                {
                    characterStat.SetStatValue(perk.powerupStatID, 0f, BlankStatMod);
                }
                else if (perk.perkType == CharacterPerk.PerkType.SCALED_POWERUP)
                {
                    // A zero divisor gives a scale of zero instead of dividing by zero. Example:
                    // base 30 with secondaryValue 10 gives 3 times perk.value.
                    float scale = perk.secondaryValue == 0f ? 0f
                        : characterStat.GetStatBaseByID(perk.secondaryStatID) / perk.secondaryValue;

                    // Scaled powerups read the base stat, not the built value.
                    var ppup = new Powerup()
                    {
                        powerupStatID = perk.powerupStatID,
                        value = perk.value * scale
                    };

                    characterStat.AddPowerup(ppup, BlankStatMod);
                }
            }
        }

        public float SolveDynamicStat(DynamicStatID dynamicStatID)
        {
            // Ratio scaling needs a perk, which this overload cannot supply, so it logs and
            // returns 0.
            if (dynamicStatID == DynamicStatID.PowerupRatioScale)
            {
                Debug.LogError("StatConversion not implemented.");
                return 0f;
            }

            // Solves without a perk; cases that read perk fields need the private overload.
            return SolveDynamicStat(dynamicStatID, null, _characterStat, out bool _);
        }

        private float SolveDynamicStat(DynamicStatID dynamicStatID, CharacterPerk perk, CharacterStat characterStat, out bool isDelayedPowerup, bool isBuildStat = false)
        {
            isDelayedPowerup = false;
            switch (dynamicStatID)
            {
                // Counts items whose data is a weapon, shield weapons included.
                case DynamicStatID.WeaponCount:
                    return inventoryGrid.AllInstancedItems().Count(x => x.ItemData is InventoryWeaponData);
                case DynamicStatID.UniqueWeaponCount:
                    return CountUniqueWeapon();
                // Everything that is not weapon data counts as a tool.
                case DynamicStatID.ToolCount:
                    return inventoryGrid.AllInstancedItems().Count(x => !(x.ItemData is InventoryWeaponData));
                case DynamicStatID.ItemCount:
                    return inventoryGrid.AllInstancedItems().Count();
                // Counts every unlocked cell, filled or empty.
                case DynamicStatID.InventoryCellCount:
                    return inventoryGrid.Grid.AllCellsWhere(x => !x.IsLocked).Count();
                case DynamicStatID.InventoryPermanentCount:
                    // The character's starting cells are subtracted, leaving only cells unlocked
                    // during the run.
                    return inventoryGrid.Grid.AllCellsWhere(x => !x.IsLocked).Count() - _characterData.startingInventoryMask.StartCellNumber;
                // Counts unlocked cells with nothing placed on them.
                case DynamicStatID.InventoryUnlockedEmptyCellCount:
                    return inventoryGrid.Grid.AllCellsWhere(x => !x.IsLocked && !x.HasPlacedItem).Count();
                case DynamicStatID.CategoryWeaponCount:
                    // With notContainWeaponCategory set, items without the category tag are
                    // counted instead.
                    if (perk.notContainWeaponCategory)
                    {
                        return inventoryGrid.AllInstancedItems()
                            .Count(x => x.ItemData != null && !x.HasTag(perk.weaponCategory));
                    }
                    return inventoryGrid.AllInstancedItems()
                        .Count(x => x.ItemData != null && x.HasTag(perk.weaponCategory));
                case DynamicStatID.PowerupRatioScale:
                    isDelayedPowerup = true;
                    // If pass isBuildStat, convert to isPowerup with limitation to scale from raw stat only
                    if (isBuildStat)
                    {
                        // During stat building, scaling reads only the base stat so the delayed
                        // powerups do not feed into themselves.
                        return ResolveDynamic(characterStat.GetStatBaseByID(perk.secondaryStatID), perk.secondaryStatID) / perk.secondaryValue;
                    }
                    else
                    {
                        return ResolveDynamic(characterStat.GetStatByID(perk.secondaryStatID), perk.secondaryStatID) / perk.secondaryValue;
                    }
                // Non-shield weapons beyond the first: three such weapons give 2, and none gives
                // 0.
                case DynamicStatID.ExtraWeaponCount:
                    return Mathf.Max(0,
                        inventoryGrid.AllInstancedItems().Count(x => x.ItemData is InventoryWeaponData d && !d.isShieldItem) - 1);
                // Rarity counts here match the perk's rarity exactly.
                case DynamicStatID.WeaponRarityCount:
                    return inventoryGrid.AllInstancedItems()
                        .Count(x => x.ItemData is InventoryWeaponData && x.Rarity == perk.rarityValue);
                case DynamicStatID.ToolRarityCount:
                    return inventoryGrid.AllInstancedItems()
                        .Count(x => !(x.ItemData is InventoryWeaponData) && x.Rarity == perk.rarityValue);
                case DynamicStatID.ItemRarityCount:
                    return inventoryGrid.AllInstancedItems().Count(x => x.Rarity == perk.rarityValue);
                // Both IDs return the tracker's total kill count.
                case DynamicStatID.EnemiesKilled:
                case DynamicStatID.KillCountAsDamage:
                    return _dpsTracker.KillCount;
                case DynamicStatID.Overheal:
                    return _overheal;
                // Both IDs return the hits counted this floor.
                case DynamicStatID.HowOftenHitted:
                case DynamicStatID.DamageTakenAsDamage:
                    return _takeDamaged;
                // Unlisted IDs contribute nothing.
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Calculates the character power up bonus based on inventory items, using dynamic resolvers
        /// </summary>
        public float SolveDynamicPowerUp(DynamicStatID dynamicStatID, DynamicPowerup dynamicPowerUp)
        {
            // Runtime callers use the built stat values, never build mode.
            return SolveDynamicPowerup(dynamicStatID, dynamicPowerUp, _characterStat);
        }

        /// <summary>
        /// Example: a base of 40 with secondaryValue 20 gives 2; a zero divisor gives 0.
        /// </summary>
        public float SolveDynamicConvertStatToStat(DynamicPowerup dynamicPowerUp)
        {
            if (dynamicPowerUp.secondaryValue == 0f)
            {
                return 0f;
            }

            return _characterStat.GetStatBaseByID(dynamicPowerUp.secondaryStatID) / dynamicPowerUp.secondaryValue;
        }

        private float SolveRarityRelatedPowerup(DynamicPowerup dyncPowerup, Func<InstancedItem, bool> itemFilterer)
        {
            if (!dyncPowerup.useRaritySelector)
            {
                // Without a selector, the match is exact, or the inverse when invertRarity is set.
                return !dyncPowerup.invertRarity
                    ? inventoryGrid.AllInstancedItems().Count(x => (itemFilterer == null || itemFilterer(x)) && x.Rarity == dyncPowerup.rarityValue)
                    : inventoryGrid.AllInstancedItems().Count(x => (itemFilterer == null || itemFilterer(x)) && x.Rarity != dyncPowerup.rarityValue);
            }
            else
            {
                // With a selector, the item filter is applied first and the selector picks the
                // comparison.
                IEnumerable<InstancedItem> itemFilter = itemFilterer == null ? inventoryGrid.AllInstancedItems()
                    : inventoryGrid.AllInstancedItems().Where(itemFilterer);
                switch (dyncPowerup.raritySelector)
                {
                    case RaritySelector.Eq:
                        return itemFilter.Count(x => x.Rarity == dyncPowerup.rarityValue);
                    case RaritySelector.NEq:
                        return itemFilter.Count(x => x.Rarity != dyncPowerup.rarityValue);
                    case RaritySelector.Less:
                        return itemFilter.Count(x => x.Rarity < dyncPowerup.rarityValue);
                    case RaritySelector.GEq:
                        return itemFilter.Count(x => x.Rarity >= dyncPowerup.rarityValue);
                    // Unlisted selectors count nothing.
                    default:
                        return 0;
                }
            }

        }
        
        /// <summary>
        /// Item-side counterpart of SolveDynamicStat; category and rarity cases read the powerup's
        /// fields, and shield weapons are excluded from weapon rarity counts.
        /// </summary>
        private float SolveDynamicPowerup(DynamicStatID dynamicStatID, DynamicPowerup dyncPowerup, CharacterStat characterStat, bool isBuildStat = false)
        {
            switch (dynamicStatID)
            {
                case DynamicStatID.WeaponCount:
                    return inventoryGrid.AllInstancedItems().Count(x => x.ItemData is InventoryWeaponData);
                case DynamicStatID.UniqueWeaponCount:
                    return CountUniqueWeapon();
                case DynamicStatID.ToolCount:
                    return inventoryGrid.AllInstancedItems().Count(x => !(x.ItemData is InventoryWeaponData));
                case DynamicStatID.ItemCount:
                    return inventoryGrid.AllInstancedItems().Count();
                case DynamicStatID.InventoryCellCount:
                    return inventoryGrid.Grid.AllCellsWhere(x => !x.IsLocked).Count();
                case DynamicStatID.InventoryPermanentCount:
                    return inventoryGrid.Grid.AllCellsWhere(x => !x.IsLocked).Count() - _characterData.startingInventoryMask.StartCellNumber;
                case DynamicStatID.InventoryUnlockedEmptyCellCount:
                    return inventoryGrid.Grid.AllCellsWhere(x => !x.IsLocked && !x.HasPlacedItem).Count();
                // Both IDs count items whose data carries the powerup's category tag.
                case DynamicStatID.CategoryWeaponCount:
                case DynamicStatID.ItemCountByCategory:
                    return inventoryGrid.AllInstancedItems()
                        .Count(x =>
                            x.ItemData != null &&
                            x.ItemData.HasTag(dyncPowerup.weaponCategory));
                case DynamicStatID.PowerupRatioScale:
                case DynamicStatID.ValuePowerUpStat:
                case DynamicStatID.UsingSecondaryStatID:
                case DynamicStatID.Widening:
                    // Every stat-ratio case returns 0 for a zero divisor.
                    if (dyncPowerup.secondaryValue == 0f)
                    {
                        return 0f;
                    }

                    // If pass isBuildStat, convert to isPowerup with limitation to scale from raw stat only
                    if (isBuildStat)
                    {
                        return ResolveDynamic(characterStat.GetStatBaseByID(dyncPowerup.secondaryStatID), dyncPowerup.secondaryStatID) / dyncPowerup.secondaryValue;
                    }
                    else
                    {
                        return ResolveDynamic(characterStat.GetStatByID(dyncPowerup.secondaryStatID), dyncPowerup.secondaryStatID) / dyncPowerup.secondaryValue;
                    }
                // Same as the perk version: non-shield weapons minus one, never negative.
                case DynamicStatID.ExtraWeaponCount:
                    return Mathf.Max(0,
                        inventoryGrid.AllInstancedItems().Count(x => x.ItemData is InventoryWeaponData d && !d.isShieldItem) - 1);
                case DynamicStatID.WeaponRarityCount:
                    return SolveRarityRelatedPowerup(dyncPowerup, item => item.ItemData is InventoryWeaponData d && !d.isShieldItem);
                case DynamicStatID.ToolRarityCount:
                    return SolveRarityRelatedPowerup(dyncPowerup, item => !(item.ItemData is InventoryWeaponData));
                case DynamicStatID.ItemRarityCount:
                    return SolveRarityRelatedPowerup(dyncPowerup, null);
                // Kill count and damage-taken cases read the same counters as SolveDynamicStat.
                case DynamicStatID.EnemiesKilled:
                case DynamicStatID.KillCountAsDamage:
                    return _dpsTracker.KillCount;
                case DynamicStatID.Overheal:
                    return _overheal;
                case DynamicStatID.DamageTakenAsDamage:
                    return _takeDamaged;
                // HowOftenHitted is not handled here and falls to 0.
                default:
                    return 0f;
            }
        }

        private HashSet<ItemID> _itemIdBuffer;

        /// <summary>
        /// The set is reused between calls to avoid allocating each time.
        /// </summary>
        private int CountUniqueWeapon()
        {
            if (_itemIdBuffer == null)
            {
                _itemIdBuffer = new HashSet<ItemID>();
            }

            _itemIdBuffer.Clear();
            // Duplicate copies of the same weapon ID count only once.
            inventoryGrid.AllInstancedItems().ForEach( x =>
            {
                if (x.ItemData is InventoryWeaponData)
                {
                    _itemIdBuffer.Add(x.ItemData.ItemID);
                }
            });

            return _itemIdBuffer.Count;
        }

        /// <summary>
        /// Runs on every eventCharacterHealthUpdated because Awake subscribes it.
        /// </summary>
        private void UpdateHealth()
        {
            // Clamps only downward; health below the maximum is left unchanged.
            if (Health > MaxHealth)
            {
                Health = MaxHealth;
            }
        }

        /// <summary>
        /// Rebuilds all weapon players from the grid: the old ones are destroyed, capacities are
        /// sized, then each weapon or component is loaded.
        /// </summary>
        public void SynchronizeWeapons()
        {
            ClearWeaponPlayers();

            var slotCount = 0;
            var ringCount = 0;
            foreach (var item in inventoryGrid.AllInstancedItems())
            {
                if (item.ItemData is InventoryWeaponData weaponData)
                {
                    // Shield weapons count toward ring capacity and also take a mounting slot.
                    if (weaponData.isShieldItem)
                    {
                        ringCount++;
                    }
                    // A component weapon takes one slot per component instead of one for itself.
                    if (weaponData.hasComponent)
                    {
                        slotCount += weaponData.componentData.components.Count;
                    }
                    else
                    {
                        slotCount++;
                    }
                }
            }

            // Capacity is set before loading because each emitted weapon is added to the mounting
            // manager.
            _mountingManager.ConfigureCapacity(slotCount, true);
            _anchoringManager.GetRingProvider().ConfigureRingCapacity(ringCount, true);
            
            foreach (var item in inventoryGrid.AllPlacedItems())
            {
                if (item.ItemData is InventoryWeaponData weaponData)
                {
                    if (weaponData.hasComponent)
                    {
                        // Components are loaded as separate weapons; the parent item itself is not
                        // loaded.
                        item.InstancedItem.InitializeComponents();
                        foreach (var ci in item.InstancedItem.Components)
                        {
                            LoadWeapon(ci, true, null);
                        }
                        continue;
                    }
                    LoadWeapon(item.InstancedItem, true, null);
                }
            }

            // The auto-equipped shield weapon is added to _weaponPlayers through the callback, but
            // not to _instancedWeapons or a mounting slot.
            if (ringCount > 0 && _characterData.HasPerk(CharacterPerk.PerkType.AUTO_EQUIP_SYNCHRONIZE_RING, out CharacterPerk equipShieldPerk))
            {
                InstancedItem defenseWeapon = new InstancedItem(inventoryItemManifest.GetItem(equipShieldPerk.itemID), ItemRarity.Common);
                LoadWeapon(defenseWeapon, false, loadedPlayer => _weaponPlayers.Add(loadedPlayer));
            }

            // The sync weapon perk is applied whether or not any ring exists.
            if (_characterData.HasPerk(CharacterPerk.PerkType.AUTO_EQUIP_SYNCHRONIZE_WEAPON, out CharacterPerk equipSyncWeaponPerk))
            {
                InstancedItem SyncWeapon = new InstancedItem(inventoryItemManifest.GetItem(equipSyncWeaponPerk.itemID), ItemRarity.Common);
                LoadWeapon(SyncWeapon, false, loadedPlayer => _weaponPlayers.Add(loadedPlayer));
            }
        }

        /// <summary>
        /// Barrels stat times the configured increase; 0 without a stat.
        /// </summary>
        public float BarrelBonus
        {
            get => (_characterStat?.barrelsBonus ?? 0) * statScalingConfig.barrelIncrease;
        }

        public float OverHeal => _overheal;

        /// <summary>
        /// The setter raises the health event, so assignments through it are also clamped. Direct
        /// writes to the field elsewhere raise the event themselves.
        /// </summary>
        public float Health
        {
            get { return health; }
            set
            {
                health = value;
                eventCharacterHealthUpdated?.Invoke();
            }
        }

        /// <summary>
        /// 0 before a stat exists.
        /// </summary>
        public float Luck =>
            _characterStat != null
                ? _characterStat.GetStatByID(PowerUpStatID.Luck)
                : 0f;

        /// <summary>
        /// Changes the live stat only; the next rebuild restores the base value.
        /// </summary>
        private void IncreaseLuck(int amount)
        {
            _characterStat.luck += amount;
        }

        public int RevivalCount
        {
            get
            {
                return _characterStat != null ? _characterStat.revival : 0;
            }
            // Writes the live stat; the next rebuild resets it from stacked bonuses.
            set
            {
                if (_characterStat != null)
                {
                    _characterStat.revival = value;
                }
            }
        }

        /// <summary>
        /// Example: base 20, vitality 5 and bonus 3 give 28; the result is never below 1.
        /// </summary>
        public float MaxHealth =>
            _characterStat != null
                ? Mathf.Max(_characterStat.maxHealthBase + Vitality + _bonusHealth, 1)
                : 1f;

        public float Vitality
        {
            get
            {
                if (_characterStat != null)
                {
                    var vitality = _characterStat.GetStatByID(PowerUpStatID.Vitality);
                    // Vitality includes dynamic resolvers and runtime conversion entries.
                    return ResolveDynamic(vitality, PowerUpStatID.Vitality);
                }

                return 0f;
            }
        }

        public float Bigger
        {
            get
            {
                // Bigger adds item dynamic powerups for the Bigger stat.
                return (_characterStat != null) ? _characterStat.GetStatByID(PowerUpStatID.Bigger) + ResolveDynamicBigger() : 0f;
            }
        }

        /// <summary>
        /// Range, the three powers, recovery and lifesteal all read the built stat plus
        /// ResolveDynamic.
        /// </summary>
        public float Range
        {
            get
            {
                if (_characterStat != null)
                {
                    var range = _characterStat.GetStatByID(PowerUpStatID.Range);
                    return ResolveDynamic(range, PowerUpStatID.Range);
                }

                return 0f;
            }
        }

        public float MagicPower
        {
            get
            {
                if (_characterStat != null)
                {
                    var power = _characterStat.GetStatByID(PowerUpStatID.MagicPower);
                    return ResolveDynamic(power, PowerUpStatID.MagicPower);
                }

                return 0f;
            }
        }

        public float MeleePower
        {
            get
            {
                if (_characterStat != null)
                {
                    var power = _characterStat.GetStatByID(PowerUpStatID.MeleePower);
                    return ResolveDynamic(power, PowerUpStatID.MeleePower);
                }

                return 0f;
            }
        }

        public float ProjectilePower
        {
            get
            {
                if (_characterStat != null)
                {
                    var power = _characterStat.GetStatByID(PowerUpStatID.ProjectilePower);
                    return ResolveDynamic(power, PowerUpStatID.ProjectilePower);
                }

                return 0f;
            }
        }

        /// <summary>
        /// Reads the Regeneration stat through GetStatByID; RecoveryHP uses the stat's recovery
        /// field instead.
        /// </summary>
        public float Recovery
        {
            get
            {
                if (_characterStat != null)
                {
                    var recovery = _characterStat.GetStatByID(PowerUpStatID.Regeneration);
                    return ResolveDynamic(recovery, PowerUpStatID.Regeneration);
                }

                return 0f;
            }
        }

        public float LifeSteal
        {
            get
            {
                if (_characterStat != null)
                {
                    var lifeSteal = _characterStat.GetStatByID(PowerUpStatID.LifeSteal);
                    return ResolveDynamic(lifeSteal, PowerUpStatID.LifeSteal);
                }

                return 0f;
            }
        }

        public float MoveSpeed
        {
            get
            {
                // 0 until config, stat and movement are all available.
                if (_characterStat == null || _gameConfig == null || _heroMovement == null)
                {
                    return 0f;
                }

                // Example: base 5, move speed mod 1.2 and a 0.25 debuff slow give 4.5 before
                // dynamic bonuses.
                var movementSpeed = _gameConfig.heroMovementSpeedBase *
                                    _characterStat.MoveSpeedMod *
                                    (1f - _debuffManager.SpeedMod);

                return ResolveDynamic(movementSpeed, PowerUpStatID.MovementSpeed);
            }
        }

        public float MoveSpeedMultiplier
        {
            get
            {
                var speed = MoveSpeed;
                // Speeds at or below the base give 1. Above it, each base's worth of extra speed
                // adds heroMovementSpeedIncreaseMultiplier.
                if (speed <= _gameConfig.heroMovementSpeedBase)
                {
                    return 1;
                }

                // Example: base 5, speed 7.5 and a multiplier of 0.4 give 1 + 0.5 × 0.4 = 1.2.
                var diff = (speed - _gameConfig.heroMovementSpeedBase) / _gameConfig.heroMovementSpeedBase;
                return 1 + diff * _gameConfig.heroMovementSpeedIncreaseMultiplier;
            }
        }

        /// <summary>
        /// 0 when no movement component is cached.
        /// </summary>
        public float AccelerationTimer => _heroMovement != null
            ? _heroMovement.AccelerationTimer
            : 0;

        public bool IsStationary
        {
            get
            {
                if (_heroMovement != null)
                {
                    if (_heroMovement.IsStationary)
                    {
                        // Check other movement actions (e.g. Dash)
                        foreach (CharacterActionDefinition characterActionDefinition in characterActions)
                        {
                            if (characterActionDefinition.action is IMovementUpdate)
                            {
                                if (!characterActionDefinition.action.IsCompleted())
                                {
                                    return false;
                                }
                            }
                        }
                        
                        return true;
                    }
                    return false;
                }
                else
                {
                    // With no movement component the hero counts as stationary.
                    return true;
                }
            }
        }

        /// <summary>
        /// True while the Dash action has not completed; false when there is no Dash.
        /// </summary>
        public bool IsDashing
        {
            get
            {
                if (characterActions is object)
                {
                    var dashAction = characterActions.Find(x => x.actionID == CharacterActionID.Dash);
                    if (dashAction != null)
                    {
                        return !dashAction.action.IsCompleted();
                    }
                }
                return false;
            }
        }

        public List<float> DashRecoveryProgresses
        {
            get
            {
                if (characterActions is object)
                {
                    var dashAction = characterActions.Find(x => x.actionID == CharacterActionID.Dash);
                    if (dashAction != null)
                    {
                        // The Dash action is cast to DashAction to read its cooldown progress;
                        // null when no Dash exists.
                        return (dashAction.action as DashAction).CooldownRecoverProgress;
                    }
                }
                return null;
            }
        }

        public int TotalPossibleDash
        {
            get
            {
                if (characterActions is object)
                {
                    var dashAction = characterActions.Find(x => x.actionID == CharacterActionID.Dash);
                    if (dashAction != null)
                    {
                        return (dashAction.action as DashAction).TotalPossibleDash;
                    }
                }
                // Defaults to one dash when there is no Dash action.
                return 1;
            }
        }

        public float Armor
        {
            get
            {
                if (_characterStat != null)
                {
                    // Armor adds item dynamic powerups for ArmorPoint.
                    return _characterStat.GetStatByID(PowerUpStatID.ArmorPoint) + ResolveDynamicArmor();
                }

                return 0f;
            }
        }

		public float DamageReduction
        {
            get
            {
                if (_characterStat != null)
                {
                    // Armor is rounded to a whole number before the lookup in the config's
                    // mapping.
                    return statScalingConfig.GetArmorValueMapping((int)Math.Round(Armor));
                }

                return 0f;
            }
        }

        /// <summary>
        /// Changes the live stat only; the next rebuild restores the base value.
        /// </summary>
        public void IncreaseDodgedChance(int amount)
        {
            _characterStat.dodgeChance += amount;
        }

        private float DodgeStat
        {
            get
            {
                float value = 0.0f;
                if (_characterStat != null)
                {
                    // Reading this also refreshes the Dodge conversion entries through
                    // ResolveItemDynamicPowerUp.
                    value = _characterStat.dodgeChance + ResolveItemDynamicPowerUp(PowerUpStatID.Dodge);
                }
                return value;
            }
        }
        
        /// <summary>
        /// Dodge example: a stat of 30 with dodgeChanceIncrease 0.01 gives 0.3, limited to
        /// MaxDodgeChance.
        /// </summary>
        private float DodgeChance => Math.Clamp(DodgeStat * statScalingConfig.dodgeChanceIncrease, 0, MaxDodgeChance);

        /// <summary>
        /// The bonus is in percent points, so 10 raises the cap by 0.1. The result stays within the
        /// final cap.
        /// </summary>
        public float MaxDodgeChance => Mathf.Clamp(statScalingConfig.maxDodgeChance + ((_characterStat != null)? _characterStat.maxDodgeBonus : 0) * 0.01f, 0, statScalingConfig.maxDodgeChanceFinal);


        /// <summary>
        /// The base from the game config; no stat changes it here.
        /// </summary>
        public float AttractDistance => attractDistanceBase;

        /// <summary>
        /// Needs a cached movement component.
        /// </summary>
        public Transform HeroTransform => _heroMovement.transform;

        public Vector3 HeroPosition => _heroMovement != null ? _heroMovement.transform.position : Vector3.zero;

        /// <summary>
        /// Zero when no movement component is cached.
        /// </summary>
        public float3 HeroPosition3 => _heroMovement != null ? HeroTransform.position : float3.zero;

        public double Experience => experience;

        public List<int> InventoryPoints => inventoryPoints;

        public float EnemySpeedMod
        {
            get
            {
                if (_characterStat != null)
                {
                    // Enemy speed stat scaled by the config modifier.
                    var enemySpeed = _characterStat.enemySpeed * statScalingConfig.enemySpeedModifier;
                    return enemySpeed;
                }
                else
                {
                    return 0f;
                }
            }
        }

        public float EnemyAmountModifier
        {
            get
            {
                if (_characterStat != null)
                {
                    // Enemy amount includes temporary IncreaseEnemyAmount powerups, which are left
                    // out of the stat rebuild.
                    var increseEnemyAmountPerkBonuses = _temporalPowerups.FindAll(x => x.powerup.powerupStatID == PowerUpStatID.IncreaseEnemyAmount).ConvertAll<float>(x => x.powerup.value);
                    var targetBonus = increseEnemyAmountPerkBonuses.Sum();
                    // Example: stat 10 plus temporary bonuses of 5 with a modifier of 0.01 gives
                    // 0.15.
                    return (_characterStat.enemyAmount + targetBonus) * statScalingConfig.enemyAmountModifier;
                }
                else
                {
                    return 0f;
                }
            }
        }

        public int EliteCountBonus
        {
            get
            {
                if (_characterStat != null)
                {
                    var increseEliteCountPerkBonuses = _temporalPowerups.FindAll(x => x.powerup.powerupStatID == PowerUpStatID.IncreaseEliteCount).ConvertAll<float>(x => x.powerup.value);
                    var targetBonus = increseEliteCountPerkBonuses.Sum();
                    // Rounded to a whole count: 1 plus a temporary 0.6 gives 2.
                    return Mathf.RoundToInt(_characterStat.eliteCount + targetBonus);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The three increase factors are 0 without a config.
        /// </summary>
        public float StrengthIncrease => statScalingConfig != null ? statScalingConfig.strengthIncrease : 0;

        public float DexterityIncrease => statScalingConfig != null ? statScalingConfig.dexterityIncrease : 0;


        public float MagicIncrease => statScalingConfig != null ? statScalingConfig.magicIncrease : 0;

        public int BonusInventoryPoint => _bonusInventoryPoint;

        /// <summary>
        /// Points from levels plus landmark bonuses.
        /// </summary>
        public int InventoryPointCount => inventoryPoints.Sum() + _bonusInventoryPoint;

        public bool IsHeroDead
        {
            get => _isHeroDead;
            set => _isHeroDead = value;
        }

        public int Gold => gold;

        public int MetaCurrencyInRun => _metaCurrencyInRun;

        public int CharacterLevel => characterLevel;

        public void EmitEventHealthUpdated()
        {
            eventCharacterHealthUpdated?.Invoke();
        }

        public void EmitEventReviveUpdated()
        {
            eventCharacterRevived?.Invoke();
        }

        public GameObject InventoryGrid => inventoryGrid.gameObject;

        /// <summary>
        /// Integer Random.Range excludes its maximum, so min 1 and max 4 give 1 to 3.
        /// </summary>
        public int NumberGoldGivingOnHit => statScalingConfig != null ? Random.Range(statScalingConfig.goldGivingOnHitConfig.min, statScalingConfig.goldGivingOnHitConfig.max) : 0;

        public int GoldGainOnHitAmount => statScalingConfig != null ? statScalingConfig.goldGivingOnHitConfig.goldGainAmount : 0;

        public int NumberGoldOnKillMarkedEnemy => statScalingConfig != null ? Random.Range(statScalingConfig.markedEnemyConfig.extraGoldOnKillMarkedEnemy.min, statScalingConfig.markedEnemyConfig.extraGoldOnKillMarkedEnemy.max) : 0;

        public int GoldGainOnKillMarkedEnemyAmount => statScalingConfig != null ? statScalingConfig.markedEnemyConfig.extraGoldOnKillMarkedEnemy.goldGainAmount : 0;

        /// <summary>
        /// x is a random drop count in [min, max) and y the gold per drop.
        /// </summary>
        public Vector2Int GoldGivingWhenKillNormalEnemyData
        {
            get
            {
                if (statScalingConfig != null)
                {
                    int number = statScalingConfig.goldGivingWhenKillNormalEnemyConfig.goldGainAmount;
                    return new Vector2Int(Random.Range(statScalingConfig.goldGivingWhenKillNormalEnemyConfig.min, statScalingConfig.goldGivingWhenKillNormalEnemyConfig.max), number);
                }
                else
                    return Vector2Int.zero;
            }
        }
        /// <summary>
        /// Same packing as the normal-enemy data, from the elite config.
        /// </summary>
        public Vector2Int GoldGivingWhenKillEliteEnemyData
        {
            get
            {
                if (statScalingConfig != null)
                {
                    int number = statScalingConfig.goldGivingWhenKillEliteEnemyConfig.goldGainAmount;
                    return new Vector2Int(Random.Range(statScalingConfig.goldGivingWhenKillEliteEnemyConfig.min, statScalingConfig.goldGivingWhenKillEliteEnemyConfig.max), number);
                }
                else
                    return Vector2Int.zero;
            }
        }
        /// <summary>
        /// Marked-enemy, curse, lamb, poison and feast values all come from the config, with zero
        /// or default values when it is missing.
        /// </summary>
        public float IncreaseMeleePowerValue => statScalingConfig != null ? statScalingConfig.markedEnemyConfig.increaseMeleePowerValue : 0f;
        public float MarkedEnemyHealthMod => statScalingConfig != null ? statScalingConfig.markedEnemyConfig.markedEnemyHealthMod : 0f;
        public float MarkedEliteHealthMod => statScalingConfig != null ? statScalingConfig.markedEnemyConfig.markedEliteHealthMod : 0f;
        public float MarkedEnemySpeedMod => statScalingConfig != null ? statScalingConfig.markedEnemyConfig.markedEnemySpeedMod : 0f;
        public float GetCurseStatusDuration => statScalingConfig != null ? statScalingConfig.curseStatusData.duration : 0f;
        public float GetCurseStatusSlowValue => statScalingConfig != null ? statScalingConfig.curseStatusData.slowValue : 0f;
        public float GetCurseStatusDamageBaseRatio =>
            statScalingConfig != null ? statScalingConfig.curseStatusData.ratioDamageBase : 0f;
        public float GetLambStatusDuration => statScalingConfig != null ? statScalingConfig.lampStatusDuration : 0f;
        public PoisonCloudData GetPoisonCloudData => statScalingConfig != null ? statScalingConfig.poisonCloudData : new PoisonCloudData();
        public float FeastStatusLowestSpeedValue => statScalingConfig != null ? statScalingConfig.feastData.lowestMoveSpeedValue : 0f;
        public float FeastStatusDamageTakenRatio => statScalingConfig != null ? statScalingConfig.feastData.ratioDamageTaken : 0f;
        /// <summary>
        /// Set during RebuildStat when an equipped item carries the matching resolver type.
        /// </summary>
        public bool CheckKillCountByStatus { get; set; }
        public bool CheckKillCount { get; set; }
        /// <summary>
        /// Only RebuildStat sets this.
        /// </summary>
        public bool AllowSuperCrit { get; private set; }
        public bool CheckEnemiesInDomain { get; set; }

        /// <summary>
        /// 0 for statuses with no recorded kills.
        /// </summary>
        public int GetCurrentNumberKill(StatusEffectID statusEffectID)
        {
            if (_killCountWithStatusData.ContainsKey(statusEffectID))
            {
                return _killCountWithStatusData[statusEffectID];
            }

            return 0;
        }

        /// <summary>
        /// Delegates to the runtime provider; containPerk is passed through unchanged.
        /// </summary>
        public float GetBonusPowerUpRunTime(PowerUpStatID powerUpStatID, bool containPerk)
        {
            return _bonusPowerUpRuntimeProvider.GetBonusPowerUpRunTime(powerUpStatID, containPerk);
        }

        /// <summary>
        /// Uses the config's table to turn a raw shield value into shield points.
        /// </summary>
        public float FindMatchingShieldValueConvert(float value)
        {
            return statScalingConfig.FindMatchingShieldValueConvert(value);
        }

        public double RequiredExperience()
        {
            var table = ExperienceTable;
            // Level 1 reads row 0, level 3 reads row 2.
            int idx = characterLevel - 1;
            // Levels beyond the table reuse its last row.
            if (idx >= table.expToLevelUpTable.Count)
            {
                return table.expToLevelUpTable.Last().requiredExp;
            }

            return table.expToLevelUpTable[idx].requiredExp;
        }

        /// <summary>
        /// Same row lookup as RequiredExperience, for any level.
        /// </summary>
        public int InventoryPointsForLevel(int level)
        {
            var table = ExperienceTable;
            int idx = level - 1;
            if (idx >= table.expToLevelUpTable.Count)
            {
                return table.expToLevelUpTable.Last().inventoryPoints;
            }

            return table.expToLevelUpTable[idx].inventoryPoints;
        }

        /// <summary>
        /// Applies timed immunity on the hero; the invulnerable sound plays only when sfx is true.
        /// </summary>
        public void SetInvulnerability(float duration, bool flash, bool sfx)
        {
            _hero.SetImmunity(duration, flash);
            if (sfx)
                _soundPlayer.PlaySFXSound(GameSoundID.HeroInvulnerable);
        }

        /// <summary>
        /// Summing first applies the multipliers once and handles all resulting level-ups in one
        /// batch.
        /// </summary>
        public void AddExperienceBatch(NativeList<EnemyDeathData> collectedData)
        {
            int sum = 0;
            foreach (EnemyDeathData data in collectedData)
            {
                sum += data.exp;
            }

            AddExperience(sum);
        }

        public void AddExperience(float exp)
        {
            // Dead heroes and ended games gain nothing.
            if (_isHeroDead)
            {
                return;
            }
            
            if(gameManager.IsGameEnded)
            {
                return;
            }

            // Experience multiplier example: expGain 10, experienceGainIncrease 0.01 and a zero
            // gain modifier give 1.1, so 100 raw exp becomes 110 before the level multiplier.
            float expGainMod = (1 + _characterStat.expGain * statScalingConfig.experienceGainIncrease) * (1f + _experienceGainModifier);

            // Final gain is the raw amount times the stat multiplier times the level multiplier.
            float finalExp = exp * expGainMod * _levelExpModifier;

            experience += finalExp;
            
            // The raw, unmodified amount is what goes to the DPS tracker, not finalExp.
            _dpsTracker.AddRawCharacterExperience(exp);

            // Listeners see the new total before any level-up below.
            eventExperienceUpdated?.Invoke();

            // A single large gain can cross several thresholds, so leveling loops in
            // LevelUpMultiple instead of adding one level here.
            if (experience >= RequiredExperience())
            {
                LevelUpMultiple();
            }
        }

        private void LevelUpMultiple()
        {
            // Kept to report how many levels this batch gained.
            int initialLevel = characterLevel;
            // Each pass subtracts the requirement of the current level before incrementing, so
            // leftover experience carries into the next level. Past the end of the table the last
            // row's requirement repeats.
            while (experience >= RequiredExperience())
            {
                // Points are taken from the row of the level being left, before the increment.
                inventoryPoints.Add(InventoryPointsForLevel(characterLevel));
                experience -= RequiredExperience();
                characterLevel++;
                // Every level grants one max health through _bonusHealth and also heals one point,
                // so the current health fraction is not reduced.
                _bonusHealth += 1;
                health += 1;
                _levedUpCount++;

                // Landmark bonuses are checked against the level just reached, so this must come
                // after characterLevel++.
                AddBonusInventoryPoint();

                // Listeners are notified once per level gained.
                eventInventoryPointsUpdated?.Invoke();
                eventCharacterLevelUpdated?.Invoke();
                eventExperienceUpdated?.Invoke();
                eventCharacterHealthUpdated?.Invoke();
            }

            // One collector event reports the total number of levels gained in this batch.
            collectorManager.ProcessEvent(new CollectorEvent
            {
                eventType = CollectorEventType.LEVELED_UP,
                value = characterLevel - initialLevel
            });

            // One sound plays per batch, however many levels were gained.
            _soundPlayer.PlayUISound(GameSoundID.LevelUp);
        }

        /// <summary>
        /// Drops level and landmark points alike.
        /// </summary>
        public void ClearInventoryPoints()
        {
            _bonusInventoryPoint = 0;
            inventoryPoints.Clear();
            eventInventoryPointsUpdated?.Invoke();
        }

        /// <summary>
        /// Grants the current level's points without changing the level or experience.
        /// </summary>
        public void IncreaseInventoryPoints()
        {
            inventoryPoints.Add(InventoryPointsForLevel(characterLevel));
            eventInventoryPointsUpdated?.Invoke();
            
            collectorManager.ProcessEvent(new CollectorEvent
            {
                eventType = CollectorEventType.LEVELED_UP,
                value = 1
            });
            
            _soundPlayer.PlaySFXSound(GameSoundID.XPAugmentOpen);
        }

        /// <summary>
        /// Gives the current level's requirement while in combat; gain multipliers still apply, so
        /// more than one level can follow.
        /// </summary>
        public void TestLevelUp()
        {
            if (GameStateMachine.Instance.CurrentStateID == StateID.Combat)
            {
                AddExperience((float)RequiredExperience());
            }
        }

        /// <summary>
        /// Each pass uses the requirement at that moment, so later passes grant larger amounts as
        /// the level rises.
        /// </summary>
        private void TestMultipleLevelUp(int times = 5)
        {
            if (GameStateMachine.Instance.CurrentStateID == StateID.Combat)
            {
                for (int i = 0; i < times; i++)
                {
                    AddExperience((float)RequiredExperience());
                }
            }
        }

        public void AddGold(int amount, bool isSell = false)
        {
            // When the gold-to-HP perk is active, selling turns the whole amount into max health
            // and no gold is added.
            if (GainFractionGoldToMaxHp && isSell)
            {
                AddMaxHp(amount);
            }
            else
            {
                // The fractional remainder carries between calls so small multipliers are not lost
                // to flooring. For example, amount 3 with a gain multiplier of 1.5 gives 4.5: 4
                // gold is added and 0.5 is kept for the next call.
                float fn = amount * _characterStat.ResourceGainMod * (1f + _goldGainModifier) + goldFractional;
                // Only whole gold is applied.
                int ni = Mathf.FloorToInt(fn);

                goldFractional = fn - ni;
                if (GainFractionGoldToMaxHp)
                {
                    // Part of the floored gold is diverted into max HP; ni is replaced by the gold
                    // left after that conversion.
                    ConvertGoldToMaxHp(ni, out int goldAfterConvert);
                    ni = goldAfterConvert;
                }

                // The balance grows by the floored and possibly converted amount.
                gold += ni;

                // The tracker records the same amount added to the balance.
                _dpsTracker.AddGoldEarned(ni);

                // Listeners get the new balance.
                eventCharacterGoldUpdated?.Invoke(gold);
            }
        }

        public void ConvertGoldToMaxHp(int goldAmount, out int numberGoldAfterConvertInt)
        {
            // Two fractional accumulators are kept, one for the gold share and one for the HP
            // produced. This lets repeated small conversions add up exactly over time.
            float fn = goldAmount * _fractionGoldToHp + _goldConvertToHpFractional;
            // Whole gold diverted to HP.
            int ni = Mathf.FloorToInt(fn);

            _goldConvertToHpFractional = fn - ni;

            // The diverted gold becomes HP at the goldToHpRatio rate (y HP per x gold). Only whole
            // HP points are applied, and the remainder carries over.
            float fh = GetNumberHpConvertFromGold(ni) + _maxHpFractional;
            int nh = Mathf.FloorToInt(fh);

            _maxHpFractional = fh - nh;

            // The gold remainder is recomputed from the unconverted share, reusing the same carry
            // field that was just updated.
            float fng = goldAmount * (1f - _fractionGoldToHp) + _goldConvertToHpFractional;

            // Example: 10 gold with a 0.3 share and ratio (5, 1) diverts 3 gold worth 0.6 HP,
            // carried since it is under one point, and keeps 7 gold.
            numberGoldAfterConvertInt = Mathf.FloorToInt(fng);
            _goldConvertToHpFractional = fng - numberGoldAfterConvertInt;

            // Only whole HP reaches the maximum.
            AddMaxHp(nh);
        }

        private void AddMaxHp(int value)
        {
            // Raising the maximum also heals by the same amount. UpdateHealth then clamps in case
            // health ends up above the new maximum.
            _bonusHealth += value;
            health += value;
            UpdateHealth();
            eventCharacterHealthUpdated?.Invoke();
        }

        /// <summary>
        /// Example: 10 gold with ratio (5, 2) gives 4 HP.
        /// </summary>
        public float GetNumberHpConvertFromGold(int goldAmount)
        {
            return goldAmount / statScalingConfig.goldToHpRatio.x * statScalingConfig.goldToHpRatio.y;
        }

        /// <summary>
        /// Same formula as the gold conversion, using the price ratio.
        /// </summary>
        public float GetNumberHpConvertFromPrice(int goldAmount)
        {
            return goldAmount / statScalingConfig.priceToHpRatio.x * statScalingConfig.priceToHpRatio.y;
        }

        
        public void RemoveGold(int amount, bool isBuy = false)
        {
            // With the buy-with-health perk, buying costs max HP instead of gold. If the limit
            // would be crossed, nothing is charged, yet the method still returns without touching
            // gold.
            if (CanPayHpToBuyItem && isBuy)
            {
                if (this.MaxHealth - amount >= statScalingConfig.limitHealthWhenPayHpToBuyItem)
                {
                    // Payment lowers the bonus max health, and UpdateHealth clamps current health
                    // to the new maximum.
                    _bonusHealth -= amount;
                    UpdateHealth();
                    eventCharacterHealthUpdated?.Invoke();
                    eventCharacterStatUpdated?.Invoke(CharacterStat);
                }
                
                return;
            }
            
            // Gold is only spent when the balance covers the whole amount; otherwise the call does
            // nothing.
            if (gold >= amount)
            {
                // The purchase is reported to the collector with the amount spent.
                gold -= amount;
                eventCharacterGoldUpdated?.Invoke(gold);
                collectorManager.ProcessEvent(new CollectorEvent
                {
                    eventType = CollectorEventType.BUY_WITH_GOLD,
                    value = amount
                });
            }
        }

        /// <summary>
        /// Set by Revive and by a fatal hit with revivals left; AddDamage ignores further deaths
        /// while it is true.
        /// </summary>
        public bool IsReviving
        {
            get => _isReviving;
            set => _isReviving = value;
        }

        public void SpawnVFXRevive(Vector3 position)
        {
            GameObject prefab = vfxRevivePrefab;
            // Lower VFX quality uses the alternate prefab.
            if (gameManager.IsVfxHighQuality() == false)
            {
                prefab = vfxAlternateRevivePrefab;
            }
            
            // Instantiated without a parent at the computed position.
            var vfx = Object.Instantiate(prefab);

            // The effect's height is replaced with the fixed offset rather than added to the
            // hero's height.
            position.y = offsetYSpawnVFX;

            vfx.transform.position =  position;

            // A duration of zero or less means the effect is never destroyed here.
            if (vfxReviveDuration > 0f)
            {
                Destroy(vfx, vfxReviveDuration);
            }
        }

        private bool _isReviving = false;

        public void Revive()
        {
            // Marks the revive in progress before the coroutine starts.
            _isReviving = true;
            
            // Spending a revival first decrements the stacked Revival bonus, so that RebuildStat,
            // which re-adds stacked bonuses, does not restore the used revival.
            var index = _stackedBonuses.FindIndex(powerUp => powerUp.powerupStatID == PowerUpStatID.Revival);

            // Find revival counter bonus to reduce, if available
            if (index != -1)
            {
                var powerup = _stackedBonuses[index];
                powerup.value -= 1;

                // A bonus whose value drops to zero is removed from the stack instead of being
                // kept at zero.
                if (powerup.value > 0f)
                {
                    _stackedBonuses[index] = powerup;
                }
                else
                {
                    _stackedBonuses.Remove(_stackedBonuses[index]);
                }
            }
            
            // The live stat is decremented as well, so the revival is counted as used before the
            // next rebuild.
            _characterStat.revival--;
            
            var character = weaponParentTransform.GetComponent<Character>();
            // The coroutine runs on this manager, not on the character.
            StartCoroutine(character.Revive());

            Debug.Log("Hero Revive");
        }

        /// <summary>
        /// Restores character health by given value
        /// </summary>
        /// <param name="hp"></param>
        /// <param name="sfx"></param>
        /// <param name="spawnNumberOnChanges"></param>
        /// <param name="source"></param>
        /// <param name="isHealingEffect">isHealingEffect false mean this heal point not increase due to vampiric, soul drinker,...</param>
        /// <returns>If hero is healed, return true, otherwise don't spawn health number (error or already full health)</returns>
        public bool RestoreHealthpoint(float hp, bool sfx, bool spawnNumberOnChanges, HealthRestorationSource source, bool isHealingEffect = true)
        {
            // Healing is ignored while dead or before the character is set up; false means no
            // health number should be shown.
            if (_isHeroDead || _characterInitialized == false)
            {
                return false;
            }

            // Characters that forbid regeneration can still heal from potions, and from no other
            // source.
            if (_characterData.ForbidRegenHealth && source != HealthRestorationSource.FromHpPotion)
            {
                return false;
            }

            // Healing multipliers from item behaviours are cached per source until the next
            // rebuild or level end clears _healingEffects.
            float healingEffect = isHealingEffect ? GetHealingEffect(source) : 1f;

            float oldHealth = health;
            // Example: 10 healing with a 1.5 effect gives 15.
            float newHealth = oldHealth + hp * healingEffect;
            float maxHealth = MaxHealth;
            
            float overFlowHealth = 0f;

            // Health is limited to the maximum; the excess is handled below.
            health = Mathf.Min(newHealth, maxHealth);

            // Changes of 0.01 or less count as no change, so no number is spawned for them.
            bool healthModified = Math.Abs(oldHealth - health) > 0.01f;

			// Health above the maximum is banked as overheal rather than discarded. For example,
			// 95 health plus 10 healing with a max of 100 banks 5.
			if (newHealth > maxHealth)
            {
                overFlowHealth = newHealth - maxHealth;
                _overheal += overFlowHealth;

                // Regeneration-bonus healing does not raise this collector event.
                if (source != HealthRestorationSource.FromHealthRegenerationBonus)
                {
                    //Arrives at the next floor without spending more overheal HP
                    collectorManager.ProcessEvent(new CollectorEvent
                    {
                        eventType = CollectorEventType.ENEMY_KILLED,
                        value = 1
                    });
                }
            }

            // The health event fires even when nothing changed.
            eventCharacterHealthUpdated?.Invoke();
            // The healed amount reported is the actual whole-point increase, never negative,
            // rather than the requested hp.
            eventCharacterHealed?.Invoke(source, Mathf.Max(0, Mathf.FloorToInt(health - oldHealth)));

            if (sfx)
            {
                // Throttled so rapid heals do not stack sounds.
                _soundPlayer.PlayThrottledSFXSound(GameSoundID.CharacterHealed);
            }

            // Characters with overheal behaviour still show a number when already at full health,
            // if at least one point overflowed.
            if (spawnNumberOnChanges && healthModified)
            {
                // The number shows the requested healing after the effect, not the amount actually
                // applied.
                _damageNumberProvider.SpawnHealthNumber(hp * healingEffect);
            }
            else if (_characterData.HasOverhealBehavior && overFlowHealth >= 1)
            {
                _damageNumberProvider.SpawnHealthNumber(overFlowHealth);
                healthModified = true;
            }
            // False when the change was 0.01 or less and no overheal number was shown.
            return healthModified;
        }

        /// <summary>
        /// Computes the healing multiplier for a source once and caches it.
        /// </summary>
        private float GetHealingEffect(HealthRestorationSource restorationSource)
        {
            if (_healingEffects.ContainsKey(restorationSource))
            {
                return _healingEffects[restorationSource];
            }

            // Behaviours start from a multiplier of 1 and no cap.
            float healingEffect = 1f;
            float forbiddenCap = float.MaxValue;

            foreach (var instancedItem in inventoryGrid.AllInstancedItems())
            {
                if (instancedItem.ItemData.behaviourRoutines != null &&
                    instancedItem.ItemData.behaviourRoutines.Count > 0)
                {
                    foreach (var behaviour in instancedItem.ItemData.behaviourRoutines)
                    {
                        // Each behaviour receives the running multiplier and may lower the shared
                        // cap, so the combined result depends on item iteration order.
                        healingEffect = behaviour.ResolveHealingEffect(instancedItem, restorationSource, healingEffect, ref forbiddenCap);
                    }
                }
            }

            // The smallest cap set by any behaviour limits the final multiplier.
            healingEffect = Mathf.Min(healingEffect, forbiddenCap);
            // Cached until a rebuild or floor end clears the cache.
            _healingEffects.Add(restorationSource, healingEffect);

            return healingEffect;
        }

        public void ReduceHealthPoint(float hp)
        {
            // Health is set to hp, limited by the max, rather than having hp subtracted from it.
            health = Mathf.Min(hp, MaxHealth);

            eventCharacterHealthUpdated?.Invoke();

            // Flashes the current health stat in the inventory display.
            _inventoryManager.SetStatFlicker("currentHealth");
        }

        /// <summary>
        /// Changes only the stacked bonus; the live revival count updates on the next rebuild.
        /// </summary>
        public void AddRevival(int amount)
        {
            // Revivals are stored as a single stacked Revival powerup so they survive stat
            // rebuilds.
            var index = _stackedBonuses.FindIndex(powerUp => powerUp.powerupStatID == PowerUpStatID.Revival);

            // Increment revival counter bonus, if already available. Otherwise, create a new stacked bonus
            if (index != -1)
            {
                var powerup = _stackedBonuses[index];
                powerup.value += amount;
                _stackedBonuses[index] = powerup;
            }
            else
            {
                _stackedBonuses.Add(new Powerup
                {
                    powerupStatID = PowerUpStatID.Revival,
                    value = amount
                });
            }

            // Flickers the revival stat only when the stat list exposes it.
            if (_characterStat.GetListStat().Contains("revival"))
            {
                _inventoryManager.SetStatFlicker("revival");
            }
        }

        public void AddDamage(float damage)
        {
            // Damage checks run in this order: immunity, hit cooldown, dodge, the defense-down
            // scale, attack nullify, shield-item block, shield pool, and finally health.
            if (_hero.IsInvulnerability)
            {
                return;
            }

            if (_heroInvulnerableTimer > 0f)
            {
                return;
            }

            // Read once per hit so the roll and the cap use the same value.
            float dodgeChance = DodgeChance;

            // Example: a dodge chance of 0.3 dodges a roll of 0.2 and lets a roll of 0.5 through.
            if (UnityEngine.Random.Range(0f, 1f) < dodgeChance)
            {
                // A dodge spawns text, raises the dodge event and plays a sound, and no hit
                // cooldown starts.
                _damageNumberProvider.SpawnDodgedText();
                eventCharacterDodged?.Invoke();
                _soundPlayer.PlayThrottledSFXSound(GameSoundID.Dodge);
                return;
            }

            // The DefenseDown buff scales incoming damage. A value of 0.5 turns 10 damage into 15.
            float remainDamage = damage * (1f + _buffManager[BuffManager.BuffID.DefenseDown]);

            if (remainDamage <= 0f)
            {
                return;
            }
            
            // A nullify charge absorbs a whole hit; charges are refilled on each level load from
            // the attackNullifyCount stat.
            if (_attackNullifyCount > 0)
            {
                // The nullify number shows zero damage.
                _attackNullifyCount--;
                _damageNumberProvider.SpawnNullifiedNumber(0f);
                return;
            }

            // Only the first ready shield weapon blocks. If it absorbs everything, the hit ends
            // here and no hit timer is started.
            if (CheckAttackBlocking(remainDamage, out float conditionalDamage, out float blockValue))
            {
                collectorManager.ProcessEvent(new CollectorEvent
                {
                    eventType = CollectorEventType.PLAYER_BLOCKED_DAMAGE,
                    value = Mathf.FloorToInt(blockValue)
                });
                
                // A fully blocked hit shows zero damage and ends here.
                if (conditionalDamage == 0)
                {
                    _damageNumberProvider.SpawnNullifiedNumber(0f);
                    return;
                }
                
                // The unblocked remainder continues to the shield pool and health.
                remainDamage = conditionalDamage;
            }
            
            // Damage for health starts at 0 and is set by the shield branches.
            float healthDamage = 0f;
            // Flash and hurt handling happen only when health itself was hit.
            bool showClearFlash = false;
            if (HaveShield && _currentShield > 0)
            {
                // The shield pool absorbs damage first, and any overflow goes to health.
                if (_currentShield >= remainDamage)
                {
                    // Fully absorbed: health is untouched.
                    _currentShield -= remainDamage;
                    eventShieldUpdated?.Invoke();
                    collectorManager.ProcessEvent(new CollectorEvent
                    {
                        eventType = CollectorEventType.PLAYER_BLOCKED_DAMAGE,
                        value = Mathf.FloorToInt(remainDamage)
                    });
                }
                else if (_currentShield < remainDamage)
                {
                    // Overflow example: a shield of 4 against 10 damage empties the shield and
                    // deals 6 to health.
                    healthDamage = remainDamage - _currentShield;
                    _currentShield = 0;
                    showClearFlash = true;
                    eventShieldUpdated?.Invoke();
                    collectorManager.ProcessEvent(new CollectorEvent
                    {
                        eventType = CollectorEventType.PLAYER_BLOCKED_DAMAGE,
                        value = Mathf.FloorToInt(healthDamage)
                    });
                }
                if (HaveShield && _currentShield <= 0)
                {
                    // An empty shield turns off the hero's emission effect.
                    weaponParentTransform.GetComponent<Character>().SetMaterialProperty("_ENABLEEMISSIONNOISE2", false);
                    SetShieldVFX = false;
                }
                // The block sound plays while shield remains; otherwise the configured break sound
                // plays if it has clips.
                if (_currentShield > 0)
                {
                    _soundPlayer.PlaySFXSound(GameSoundID.ShieldBlock);
                }
                else
                {
                    var audio = statScalingConfig.shieldStartFloorData.shieldBreakSfx;
                    if (audio != null && audio.audioClips.Count > 0)
                    {
                        _soundPlayer.PlayThrottledSFXSound(audio);
                    }
                }
            }
            else
            {
                // Without a shield, all remaining damage goes to health.
                healthDamage = remainDamage;
                showClearFlash = true;
            }
            
            // Health may drop below zero for a moment before the clamps below.
            health -= healthDamage;
            // This counts hits, not damage amount. It feeds the HowOftenHitted dynamic stat and
            // TakeDamagedOnFloor.
            _takeDamaged++;
            bool enableSoundHurt = true;
            // Below 1 HP, cached behaviours of the titanite-conversion type may set health back to
            // 1 and mute the hurt sound.
            if (health < 1)
            {
                foreach (var instancedItem in _itemsBehaviorReceiveDamageBelow1HPCache)
                {
                    if (instancedItem is CharacterReceiveDamageBelow1HP receiveRoutine && receiveRoutine.type == ReceiveDamageBelow1HPType.ConvertTitaniteToLife )
                    {
                        // The callback sets health to 1 and silences the hurt sound.
                        instancedItem.OnReceiveDamageBelow1HP(this, this, () =>
                        {
                            health = 1;
                            enableSoundHurt = false; // we don't need hurt sound playing when health destroy
                        });
                    }
                }
            }
            // Health never stays negative.
            if (health < 0f)
            {
                health = 0f;
            }

            // Starting the hit cooldown applies even when the shield took all the damage.
            _heroInvulnerableTimer = _gameConfig.heroDamageInvulnerablePeriod;

            // The reported damage is the post-block amount, including any part absorbed by the
            // shield pool.
            eventCharacterHealthReduced?.Invoke(Mathf.FloorToInt(remainDamage));
            eventCharacterHealthUpdated?.Invoke();

            if (showClearFlash)
            {
                weaponParentTransform.GetComponent<HeroFlash>().Flash();
            }

            if (health <= 0f)
            {
                // A hero that is already dead or reviving does not trigger death or a new revive
                // again.
                if (_isHeroDead || _isReviving)
                {
                    return;
                }

                // Fetched for the death or revive coroutine.
                var character = weaponParentTransform.GetComponent<Character>();

                // Game over happens only when no revivals are left. Otherwise movement is locked
                // while the revive coroutine runs.
                if (_characterStat.revival <= 0)
                {
                    // The dead flag blocks experience, healing and updates from here on.
                    _isHeroDead = true;
                    eventCharacterDie?.Invoke();
                    // The death coroutine runs on this manager.
                    StartCoroutine(character.Die());

                    // If the normal transition is rejected, the game-over state is forced anyway.
                    if (!GameStateMachine.Instance.ChangeState(GameStateMachine.Instance.gameoverState))
                    {
                        Debug.LogWarning($"Can't swich to gameoverState from state {GameStateMachine.Instance.CurrentStateName()}");
                        GameStateMachine.Instance.ForceChangeState(GameStateMachine.Instance.gameoverState);
                    }
                }
                else
                {
                    // Reviving blocks further deaths, and movement is locked during the coroutine.
                    _isReviving = true;
                    IsMovementLocked = true;

                    // Stops any hit flash before the revive coroutine begins.
                    weaponParentTransform.GetComponent<HeroFlash>().StopFlash();

                    StartCoroutine(character.StartRevive());
                }
            }
            else if (showClearFlash)
            {
                if (enableSoundHurt)
                {
                    _soundPlayer.PlayThrottledSFXSound(GameSoundID.HeroHurt);
                }

                // Item OnReceiveDamage routines run only for non-fatal hits on health.
                UpdateAddDamage();
                if (_heroHurt == false)
                {
                    // The floor is marked as hurt only when health actually took damage. Hits
                    // fully absorbed by the shield do not break the no-damage streak.
                    _heroHurt = showClearFlash;
                }
            }
            
            // The hit feedback plays only while the camera-shake setting equals 1.
            if (feedbackOnGetHit != null && _cameraShake.Value == 1)
            {
                feedbackOnGetHit?.PlayFeedbacks();
            }
        }

        /// <summary>
        /// Every behaviour of every equipped item gets OnReceiveDamage.
        /// </summary>
        private void UpdateAddDamage()
        {
            foreach (var instancedItem in inventoryGrid.AllInstancedItems())
            {
                if (instancedItem.ItemData.behaviourRoutines != null &&
                    instancedItem.ItemData.behaviourRoutines.Count > 0)
                {
                    foreach (var behaviour in instancedItem.ItemData.behaviourRoutines)
                    {
                        behaviour.OnReceiveDamage(this, this, instancedItem);
                    }
                }
            }
        }
        /// <summary>
        /// Stored for other systems; nothing here reads it.
        /// </summary>
        public Vector3 DamagePosition { get; set; } = Vector3.zero;

        /// <summary>
        /// Forwards to the movement component, which must be cached.
        /// </summary>
        public void DenyHeroMovementSpace(Vector3 position, float radius)
        {
            _heroMovement.DenySpace(position, radius);
        }

        public void ClampHeroMovementSpace(Vector3 position, float radius, float speed)
        {
            _heroMovement.ClampWithinSpace(position, radius, speed);
        }

        /// <summary>
        /// A sound ID without a bundle in the character data plays nothing.
        /// </summary>
        public void PlayCharacterSound(CharacterSoundID soundID)
        {
            var characterSoundBundle =  _characterData.audios.Find(x => x.soundID == soundID);
            if (characterSoundBundle != null)
            {
                _soundPlayer.PlayThrottledSFXSound(characterSoundBundle.bundle);
            }
        }

        public void SetPositionCharacter(Vector3 position)
        {
            _hero.gameObject.transform.position = position;
        }

        /// <summary>
        /// Takes effect at the next RebuildStat.
        /// </summary>
        public void AddPermanentPowerUp(Powerup powerup)
        {
            _stackedBonuses.Add(powerup);
        }

        /// <summary>
        /// Duration counts level loads. Example: a duration of 2 becomes 1 at the next load and is
        /// removed at the one after.
        /// </summary>
        public void AddTemporaryPowerUp(Powerup powerup, int duration)
        {
            _temporalPowerups.Add(new TemporalPowerup
            {
                powerup = powerup,
                duration = duration
            });
        }

        /// <summary>
        /// The persistent balance is updated through DataManager at once.
        /// </summary>
        public void AddMetaCurrency(int amount, bool isPlayFeedback = false)
        {
            DataManager.Instance.AddMaterial(amount, (int) TypeMaterial.Currency);
            // Feedback plays only when some currency was already earned this run, so the first
            // gain plays none.
            if (isPlayFeedback && _metaCurrencyInRun > 0)
            {
                OnPlayFeedbackMetaCurrencyUpdated?.Invoke();
            }
            _metaCurrencyInRun += amount;
            _soundPlayer.PlayThrottledSFXSound(GameSoundID.MetaCurrencyAdded);
            eventCharacterMetaCurrencyUpdated?.Invoke(_metaCurrencyInRun);
        }

        /// <summary>
        /// Mirrors AddMetaCurrency without the sound.
        /// </summary>
        public void RemoveMetaCurrency(int amount, bool isPlayFeedback = false)
        {
            DataManager.Instance.SubMaterial(amount, (int) TypeMaterial.Currency);
            if (isPlayFeedback && _metaCurrencyInRun > 0)
            {
                OnPlayFeedbackMetaCurrencyUpdated?.Invoke();
            }
            _metaCurrencyInRun -= amount;
            eventCharacterMetaCurrencyUpdated?.Invoke(_metaCurrencyInRun);
        }

        private IEnumerator ShowGameOverUI()
        {
            yield return new WaitForSeconds(gameoverDelay);
        }

        /// <summary>
        /// Adds up all damage types for the total, then hands the per-type map to the tracker.
        /// </summary>
        public void UpdateDamageStatistics(NativeParallelHashMap<int, float> damageMap)
        {
            float sum = 0f;

            foreach (KeyValue<int, float> kv in damageMap)
            {
                sum += kv.Value;
            }

            _dpsTracker.AddDamage(sum);

            _dpsTracker.UpdateDamageByType(damageMap);
        }

        /// <summary>
        /// Single-value form that only adds to the total.
        /// </summary>
        public void UpdateDamageStatistics(float damage)
        {
            _dpsTracker.AddDamage(damage);
        }

        public void UpdateStatusEffectInflictStatistic(int inflictedTimes) =>
            _dpsTracker.AddStatusInflictCount(inflictedTimes);

        public void UpdateKillStatistic(NativeParallelHashMap<int, int> killCountByInstanceIDMap,
            NativeList<EnemyKilledData> killTrack, NativeParallelHashMap<int, int> killCountWithStatusData,
            int killByCritCount)
        {
            // Collects per-weapon kills to send to the tracker in one call.
            List<Tuple<ItemID, int>> weaponKillCounts = new List<Tuple<ItemID, int>>();

            foreach (KeyValue<int, int> kv in killCountByInstanceIDMap)
            {
                // Kills are credited only to weapons currently loaded through LoadWeapon with emit
                // set. Ids from other sources are ignored.
                var instancedItem = _instancedWeapons.Find(x => x.InstanceID == kv.Key);

                if (instancedItem != null)
                {
                    // Per-weapon kill counts feed the per-kill damage and speed bonuses.
                    instancedItem.KillCount += kv.Value;
                    weaponKillCounts.Add(new Tuple<ItemID, int>(instancedItem.ItemData.ItemID, kv.Value));
                }
            }

            // Blind kills go only to the DPS tracker and are excluded from the per-status totals
            // below.
            if (killCountWithStatusData.ContainsKey((int)StatusEffectID.Blind))
            {
                _dpsTracker.AddKillCountWithStatusEffect(killCountWithStatusData[(int)StatusEffectID.Blind]);
            }

            // Status totals and runtime bonuses update only when an equipped resolver needs kill
            // counts.
            if (CheckKillCountByStatus || CheckKillCount)
            {
                if (CheckKillCountByStatus)
                {
                    foreach (KeyValue<int, int> kv in killCountWithStatusData)
                    {
                        // Map keys are status IDs stored as ints.
                        var id = (StatusEffectID)Enum.ToObject(typeof(StatusEffectID), kv.Key);
                        if (id != StatusEffectID.Blind)
                        {
                            if (_killCountWithStatusData.ContainsKey(id))
                            {
                                _killCountWithStatusData[id] += kv.Value;
                            }
                            else
                            {
                                _killCountWithStatusData.Add(id, kv.Value);
                            }
                        }
                    }
                }

                // Runtime resolvers that depend on kill counts are refreshed here instead of
                // through a full RebuildStat.
                if (_bonusPowerUpRuntimeProvider.DynamicResolverRunTime.Count > 0)
                {
                    _bonusPowerUpRuntimeProvider.UpdateBonusTable(_characterData, _characterStat);
                    eventCharacterHealthUpdated?.Invoke();
                    eventCharacterStatUpdated?.Invoke(CharacterStat);
                }
            }

            foreach (var data in killTrack)
            {
                // Each tracked kill is matched to its weapon player by instance ID.
                int weaponIndex = _weaponPlayers.FindIndex(x => x.InstancedItem.InstanceID == data.instancedID);

                if (weaponIndex != -1)
                {
                    // Each tracked kill rolls the killing weapon's extra-gold chance
                    // independently.
                    if (random.NextFloat(0f, 1f) < _weaponPlayers[weaponIndex].ChanceDropMoreGoldWhenKill())
                    {
                        _impactSpawner.SpawnImpacts(new ImpactPoint
                        {
                            impactType = data.isElite ? ImpactType.GoldStealerWeaponProcEliteKilled : ImpactType.GoldStealerWeaponProcEnemyKilled,
                            location = data.position
                        });
                    }
                }
            }

            // Crit kills are forwarded to every item behaviour.
            if (killByCritCount != 0)
            {
                foreach (var instancedItem in inventoryGrid.AllInstancedItems())
                {
                    if (instancedItem.ItemData.behaviourRoutines != null &&
                        instancedItem.ItemData.behaviourRoutines.Count > 0)
                    {
                        foreach (var behaviour in instancedItem.ItemData.behaviourRoutines)
                        {
                            behaviour.OnEnemiesKilled(this, this, instancedItem, killByCritCount);
                        }
                    }
                }
            }

            // Sent once with all weapon kill counts from this update.
            _dpsTracker.UpdateWeaponKillCount(weaponKillCounts);
        }

        /// <summary>
        /// Example: 10 damage against a block of 4 leaves 6 with blockValue 4; a block of 12 leaves
        /// 0 with blockValue 10.
        /// </summary>
        public bool CheckAttackBlocking(float damage, out float reducedDamage, out float blockValue)
        {
            reducedDamage = damage;
            blockValue = 0f;
            
            // Shields are checked in load order.
            foreach (var wP in _weaponPlayers)
            {
                if (wP is StandardShieldPlayer standardShieldPlayer && standardShieldPlayer.IsReady)
                {
                    // Activates the shield and runs its item's OnBlockDamage routines before the
                    // damage math.
                    standardShieldPlayer.Activate();
                    OnShieldBlock(wP.InstancedItem);

                    // The block subtracts the shield's block value. blockValue reports the full
                    // damage when everything was absorbed, and otherwise the shield's block value.
                    reducedDamage = Mathf.Max(0f, damage - standardShieldPlayer.BlockValue);
                    blockValue = reducedDamage == 0f ? damage : standardShieldPlayer.BlockValue;
                    return true;
                }
            }

            // No ready shield leaves the damage unchanged.
            return false;
        }

        /// <summary>
        /// Runs the blocking item's OnBlockDamage routines, passing this manager in all three
        /// context slots.
        /// </summary>
        private void OnShieldBlock(InstancedItem instancedItem)
        {
            if (instancedItem.ItemData.behaviourRoutines.Count > 0)
            {
                foreach (var behaviour in instancedItem.ItemData.behaviourRoutines)
                {
                    behaviour.OnBlockDamage(this, this, this, instancedItem);
                }
            }
        }

        public void DispatchProcEffects(NativeList<ProcPoint> procPoints)
        {
            foreach (ProcPoint procPt in procPoints)
            {
                // Procs from instances without a weapon player are ignored.
                var item = _weaponPlayers.Find(x => x.InstancedItem.InstanceID == procPt.instanceID);
                if (item != null)
                {
                    // Gold-on-hit and mark-on-hit procs spawn impacts; any other proc is handed to
                    // the owning weapon player.
                    if (procPt.itemGivingOnHitID != ItemGivingOnHitID.None)
                    {
                        if (procPt.itemGivingOnHitID == ItemGivingOnHitID.GainGoldWhenHit)
                        {
                            _impactSpawner.SpawnImpacts(new ImpactPoint()
                            {
                                impactType = ImpactType.DieChipDrop,
                                location = procPt.position,
                            });
                        }
                        else if (procPt.itemGivingOnHitID == ItemGivingOnHitID.MarkEnemyWhenHit)
                        {
                            _impactSpawner.SpawnImpacts(new ImpactPoint()
                            {
                                impactType = ImpactType.MarkedEnemyProcRequest,
                                location = procPt.position,
                            });
                        }
                    }
                    else
                    {
                        // Other procs are handled by the weapon player that raised them.
                        item.HandleProc(procPt);
                    }
                }
            }
        }

        /// <summary>
        /// The ForbidLifeSteal check comes before the tracker, so forbidden characters never reach
        /// TryLifeSteal.
        /// </summary>
        public void UpdateHitStatistic(int hitCount, NativeParallelHashSet<LifeStealData> lifeStealData)
        {
            if (lifeStealData.Count() > 0 &&
                !_characterData.ForbidLifeSteal && 
                _lifeStealTracker.TryLifeSteal(lifeStealData, out int totalLeech))
            {
                // A leech total of zero still fires the event, which also triggers the FlinchGold
                // payout and the lifesteal collector event.
                if (totalLeech >= 0)
                {
                    eventCharacterLifeLeech?.Invoke(totalLeech);
                }
            }

            // One throttled hit sound per batch with any hits.
            if (hitCount > 0)
            {
                _soundPlayer.PlayThrottledSFXSound(GameSoundID.WeaponHitEnemy);
            }
        }

        /// <summary>
        /// Runs only when an equipped item carries an enemy-in-domain resolver.
        /// </summary>
        public void UpdateDomainStatistics(NativeArray<int> enemyInDomainCount)
        {
            if (CheckEnemiesInDomain)
            {
                foreach (var behaviour in _itemBehaviorRoutineDomainCache)
                {
                    for (int i = 0; i < enemyInDomainCount.Length; i++)
                    {
                        // The array index is cast to DebuffDomainID, so the array order must
                        // follow that enum.
                        behaviour.OnDomainEnemyCountUpdated(this, (DebuffDomainID)i, enemyInDomainCount[i]);
                    }
                }
            
                // Runtime bonuses are refreshed after every domain update.
                _bonusPowerUpRuntimeProvider.UpdateBonusTable(_characterData, _characterStat);
            }
        }

        /// <summary>
        /// The mask needs at least two entries.
        /// </summary>
        public void Shake(NativeArray<bool> shakeMask)
        {
            if (_cameraShake.Value < 1)
            {
                return;
            }
            
            // Mask slot 0 plays the normal hit feedback, and slot 1 plays the heavy hit feedback.
            if (shakeMask[0])
            {
                feedbackHitEnemy.PlayFeedbacks();
            }
            
            if (shakeMask[1])
            {
                feedbackHeavyHitEnemy.PlayFeedbacks();
            }
        }

        /// <summary>
        /// Other shake types do nothing.
        /// </summary>
        public void ShakeSingle(ShakeType shakeType)
        {
            if (_cameraShake.Value < 1)
            {
                return;
            }
            
            switch (shakeType)
            {
                case ShakeType.EnemyHit:
                    feedbackHitEnemy.PlayFeedbacks();
                    break;
                case ShakeType.EnemyKilled:
                    feedbackHeavyHitEnemy.PlayFeedbacks();
                    break;
            }
        }

        private void Start()
        {
        }

        private void HandleRunEnd()
        {
            if (_characterInitialized)
            {
                // Stats are restored to the character's base data before health is refilled, so
                // MaxHealth reflects the base values.
                _characterStat.CopyStats(_characterData.stat);
                // Health is set to the base maximum through the setter, which raises the health
                // event.
                Health = MaxHealth;
                eventCharacterHealthUpdated?.Invoke();
                
                // Actions stop and weapon players are destroyed before the hero references are
                // dropped.
                ShutdownAllActions();
                ClearWeaponPlayers();
            }

            // Hero references are dropped because the hero object belongs to the run.
            // HandleCharacterLoaded fetches them again.
            weaponParentTransform = null;
            _heroMovement = null;
            _hero = null;
            _mountingManager = null;
            _anchoringManager = null;
            _weaponContainerTransform = null;
            _characterInitialized = false;
            
            // Status kill counts and dash routines do not carry into the next run.
            _killCountWithStatusData.Clear();
            _listRoutineDash.Clear();

            // Runtime bonuses and debuffs are cleared for the next run.
            _bonusPowerUpRuntimeProvider.ClearPowerUpBonus(_characterStat);
            _debuffManager.ClearDeBuff();

            // A death in this run is reported to the collector, and the flag is reset.
            if (_isHeroDead)
            {
                collectorManager.ProcessEvent(new CollectorEvent
                {
                    eventType = CollectorEventType.PLAYER_BROKE,
                    value = 1
                });
                _isHeroDead = false;
            }

            // Inventory Passives
            if (_startAreaManager.EnteredFloor)
            {
                // OnRunEnd routines run only when a floor was entered.
                foreach (var instancedItem in inventoryGrid.AllInstancedItems())
                {
                    if (instancedItem.ItemData.behaviourRoutines != null &&
                        instancedItem.ItemData.behaviourRoutines.Count > 0)
                    {
                        foreach (var behaviour in instancedItem.ItemData.behaviourRoutines)
                        {
                            behaviour.OnRunEnd(instancedItem);
                        }
                    }
                }
            }
            // End Inventory Passives
        }

        /// <summary>
        /// Notifies the current character's behaviours that character and weapons are ready.
        /// </summary>
        private void InvokeCharacterBehaviourReady()
        {
            foreach (CharacterBehavior behavior in TAGameManager.Instance.CurrentCharacterData.behaviors)
            {
                behavior.OnCharacterAndWeaponsReady(this);
            }
        }

        public void HandleCharacterLoaded()
        {
            // The grid is reinitialized before InitializeCharacter, so stats are built from a
            // fresh inventory.
            inventoryGrid.ReInitialize();

            // Clones the character data and takes the hero components before the counters reset.
            InitializeCharacter();
            // Reset runs after InitCharacterData so goldStart comes from the newly cloned stat.
            Reset();

            CreateLevelLandmark();

            // Actions are set up before weapons, and old weapon players are cleared.
            SetupActions();
            ClearWeaponPlayers();
            // Weapons are set up in a coroutine because it must wait for the ECS world before
            // creating the hero collider.
            StartCoroutine(SetupWeapon(0f));

            // Actions unlock and the character counts as initialized right away, before
            // SetupWeapon finishes.
            _isActionLocked = false;
            _characterInitialized = true;
            _killCountWithStatusData.Clear();
            // Runtime bonuses start empty for the new run.
            _bonusPowerUpRuntimeProvider.ClearPowerUpBonus(_characterStat);
        }

        /// <summary>
        /// Adds the floor counters and the delayed level-start routines on top of the character
        /// load.
        /// </summary>
        public void HandleRunStart()
        {
            HandleCharacterLoaded();
            // Movement and dash flags start clear for the first floor.
            _movedOnFloor = false;
            _hasDashedOnFloor = false;
            _handledEndLevel = false;
            // The level-start routines for the first floor run once the initial items have been
            // placed.
            StartCoroutine(HandleInstancedItemRoutineOnRunStartDelay());
        }

        /// <summary>
        /// Need to wait for a bit so the OnLevelStart() can be called because this is needed for validity
        /// check of placed item.
        /// </summary>
        /// <returns></returns>
        private IEnumerator HandleInstancedItemRoutineOnRunStartDelay()
        {
            // Setup completion is signalled by _initialItemSetup. Reset sets this flag to true, so
            // the wait only matters if it is cleared somewhere else.
            if (!_initialItemSetup)
            {
                while (!_initialItemSetup)
                {
                    yield return null;
                }
            }

            // One extra frame is waited so placed items can settle before OnLevelStart validates
            // them.
            yield return null;
            HandleInstancedItemRoutineOnLevelStart();
        }

        private void SetupActions()
        {
            foreach (CharacterActionDefinition chAction in characterActions)
            {
                // The ID is assigned before injection and setup.
                chAction.action.ActionID = chAction.actionID;
                CoreLifetimeScope.SharedContainer.Inject(chAction.action);
                chAction.action.Setup();
            }
        }

        private void ActivateAction(CharacterActionID actionID)
        {
            // While actions are locked, activation requests are dropped, not queued.
            if (_isActionLocked)
            {
                return;
            }

            // Unknown IDs do nothing.
            var characterAction = characterActions.Find(x => x.actionID == actionID);

            if (characterAction != null)
            {
                // An action fires only when it is activable, finished with its previous run, and
                // off cooldown.
                if (characterAction.action.IsActivable() && 
                    characterAction.action.IsCompleted() &&
                    !characterAction.action.IsInCooldown())
                {
                    characterAction.action.Activate();
                }
            }
        }

        /// <summary>
        /// Returns false when the action is missing or refuses the refund.
        /// </summary>
        public bool RefundActionCooldown(CharacterActionID actionID, RefundActionType refundActionType)
        {
            var characterAction = characterActions.Find(x => x.actionID == actionID);
            if(characterAction != null)
            {
                return characterAction.action.RefundCooldown(refundActionType);
            }
            return false;
        }

        /// <summary>
        /// Calls Reload on every action.
        /// </summary>
        private void ReloadActions()
        {
            foreach (CharacterActionDefinition chAction in characterActions)
            {
                chAction.action.Reload();
            }
        }

        private IEnumerator SetupWeapon(float delayTime)
        {
            // With a zero delay the coroutine still waits one frame, so callers in the same frame
            // are not blocked.
            if (delayTime == 0)
            {
                yield return null;
            }
            else
            {
                yield return new WaitForSeconds(delayTime);
            }

            // Waits each frame until the game manager reports the ECS world ready.
            while (!TAGameManager.Instance.IsECSWorldInitialized)
            {
                yield return null;
            }
            
            // Created once; later calls return early.
            InstantiateHeroCollider();

            // Without a helper in the scene, no starting items are placed.
            InventoryGridHelper helper = FindObjectOfType<InventoryGridHelper>();
            if (helper)
            {
                if (_gameConfig.useStartingSelectOption)
                {
                    SetupItemUseStartingSelection(helper);
                }
                else        
                {
                    SetupItemNotUseStartingSelection(helper);
                }
            }

            // Lets the run-start routine coroutine continue.
            _initialItemSetup = true;

            // Character behaviours are notified after weapons are loaded.
            InvokeCharacterBehaviourReady();
        }

        private void SetupItemUseStartingSelection(InventoryGridHelper helper)
        {
            // Counts weapon slots: the extra starting weapons plus one for the chosen starter.
            int totalCount = _characterData.extraStartingWeapons.Count;

            // A saved starter selection for this character replaces the data's selection lists.
            bool hasStarterSelectionData = DataManager.Instance.TryGetStarterSelectionData(_characterData.characterID, out var starterSelectionData);

            bool hasStartingWeaponSelection = false;
            
            if (hasStarterSelectionData)
            {
                // A saved starter selection counts as one weapon slot. The character's own
                // selection list is used only when there is no saved selection.
                totalCount += 1;
            }
            
            if (!hasStarterSelectionData && _characterData.startingWeaponsSelection.Count > 0)
            {
                totalCount += 1;
                hasStartingWeaponSelection = true;
            }
            
            // Capacity is sized before items are inserted.
            _mountingManager.ConfigureCapacity(totalCount, true);
            
            // The starting tier is Common raised by weaponTierStartingBonus and capped at the
            // highest tier.
            ItemRarity tier = ItemRarity.Common + (int)_characterStat.weaponTierStartingBonus;

            if (tier > InstancedItem.MaxTier())
            {
                tier = InstancedItem.MaxTier();
            }

            // Each entry pairs an item ID with the tier to insert it at.
            var placeItems = new List<(ItemID, ItemRarity)>();

            if (totalCount > 0)
            {
                // Extra starting weapons use the computed starting tier.
                placeItems.AddRange(_characterData.extraStartingWeapons.Select(x => (x, tier)).ToList());

                if (hasStartingWeaponSelection)
                {
                    // Only the first weapon of the selection list is used.
                    placeItems.Add((_characterData.startingWeaponsSelection[0], tier));
                }
                else if (hasStarterSelectionData && starterSelectionData.weaponID != ItemID.WEAPON_NONE)
                {
                    // A saved selection of WEAPON_NONE adds no weapon.
                    placeItems.Add((starterSelectionData.weaponID, tier));
                }

                // Perk weapons keep their own rarity and are not counted in totalCount.
                foreach (CharacterPerk perk in _characterData.perks)
                {
                    if (perk.perkType == CharacterPerk.PerkType.START_WITH_WEAPON_INVENTORY)
                    {
                        placeItems.Add((perk.itemID, perk.rarityValue));
                    }
                }
            }
            
            // Starting items are inserted at the Common tier.
            if (_characterData.startingItems.Count > 0)
            {
                placeItems.AddRange(_characterData.startingItems.Select(x => (x, ItemRarity.Common)).ToList());
            }

            if (hasStarterSelectionData)
            {
                // A saved selection of TOOL_NONE adds no item.
                if (starterSelectionData.itemID != ItemID.TOOL_NONE)
                {
                    ItemRarity itemTier = ItemRarity.Common;
                    var item = inventoryItemManifest.GetItem(starterSelectionData.itemID);
                    // Items with a fixed tier ignore the Common default.
                    if (item != null && item.tierSetting.fixedTierItem)
                    {
                        itemTier = item.tierSetting.fixedTier;
                    }
                    
                    placeItems.Add((starterSelectionData.itemID, itemTier));
                }
            }
            else if (_characterData.startingItemsSelection.Count > 0)
            {
                ItemRarity itemTier = ItemRarity.Common;
                // Only the first item of the selection list is used.
                var item = inventoryItemManifest.GetItem(_characterData.startingItemsSelection[0]);
                if (item != null && item.tierSetting.fixedTierItem)
                {
                    itemTier = item.tierSetting.fixedTier;
                }
                placeItems.Add((_characterData.startingItemsSelection[0], itemTier));
            }
            // All collected items are inserted in one call.
            helper.InsertItemsSmart(placeItems);

            // Weapons are loaded only when at least one weapon slot was counted.
            if (totalCount > 0 )
            {
                SynchronizeWeapons();
            }
        }

        /// <summary>
        /// Without any starting weapon, only the starting items are inserted and no weapons are
        /// loaded.
        /// </summary>
        private void SetupItemNotUseStartingSelection(InventoryGridHelper helper)
        {
            if (_characterData.startingWeapons.Count > 0)
            {
                // Capacity equals the number of starting weapons.
                _mountingManager.ConfigureCapacity(_characterData.startingWeapons.Count, true);

                ItemRarity tier = ItemRarity.Common + (int)_characterStat.weaponTierStartingBonus;

                if (tier > InstancedItem.MaxTier())
                {
                    tier = InstancedItem.MaxTier();
                }
                
                // Weapons, starting items and perk weapons are inserted in that order.
                List<(ItemID, ItemRarity)> insertPairs = _characterData.startingWeapons.Select(x => (x, tier))
                    .Concat(_characterData.startingItems.Select(x => (x, ItemRarity.Common)))
                    .Concat(_characterData.perks.Where(perk => perk.perkType == CharacterPerk.PerkType.START_WITH_WEAPON_INVENTORY).Select( x => (x.itemID, x.rarityValue))).ToList();

                helper.InsertItemsSmart(insertPairs);

                // Loads the weapon players for the inserted weapons.
                SynchronizeWeapons();
            }
            else if (_characterData.startingItems.Count > 0)
            {
                List<(ItemID, ItemRarity)> insertPairs = _characterData.startingItems.Select(x => (x, ItemRarity.Common)).ToList();

                helper.InsertItemsSmart(insertPairs);
            }
        }

        private void RecoveryHP()
        {
            if (_characterStat.recovery > 0f && Time.deltaTime > 0f && !_isHeroDead)
            {
                // recovery is treated as HP per minute. For example, 60 recovery with a scale of 1
                // heals 1 HP per second, accumulated as fractions.
                float healAmount = _characterStat.recovery * statScalingConfig.regenIncrease / 60f * Time.deltaTime;
                // Regeneration uses the FromOut source's healing multiplier.
                float healingEffect = GetHealingEffect(HealthRestorationSource.FromOut);

                _regeneratedHealth += healAmount * healingEffect;

                // Only whole points are applied, and the fraction stays in _regeneratedHealth.
                // Fractions still build up while regeneration is forbidden.
                int regeneratedHp = Mathf.FloorToInt(_regeneratedHealth);

                if (regeneratedHp > 0 && _characterData.ForbidRegenHealth == false)
                {
                    // Kept to report the health actually gained.
                    float remainingHealth = health;
                    float newHealth = health + regeneratedHp;
                    float maxHealth = MaxHealth;

                    health = Mathf.Min(newHealth, maxHealth);

                    // Only the applied whole points leave the accumulator.
                    _regeneratedHealth -= regeneratedHp;

                    float overFlowHealth = 0f;
                    
                    // The excess above the maximum is banked as overheal.
                    if (newHealth > maxHealth)
                    {
                        overFlowHealth = newHealth - maxHealth;
                        _overheal += overFlowHealth;
                        collectorManager.ProcessEvent(new CollectorEvent
                        {
                            eventType = CollectorEventType.ENEMY_KILLED,
                            value = 1
                        });
                    }
                    
                    eventCharacterHealthUpdated?.Invoke();
                    // This call has no null check, so at least one handler must be subscribed. The
                    // constructor always adds one in Awake.
                    eventCharacterHealed(HealthRestorationSource.FromOut, 
                        Mathf.Max(Mathf.FloorToInt(health - remainingHealth), 0));
                }
            }
        }

        /// <summary>
        /// Items mapped to their continuously updating routine.
        /// </summary>
        public Dictionary<InstancedItem, ItemBehaviorRoutine> ListRoutineUpdate => _listRoutineUpdate;

        /// <summary>
        /// Runs every frame in combat from Update.
        /// </summary>
        private void TriggerProcessUpdateBehavior()
        {
            if (_hero == null)
            {
                return;
            }
            
            // Update routines pause while permanent immunity is on, which covers the inventory
            // screen, victory and game over.
            if (Time.deltaTime > 0f &&  !_isHeroDead && _listRoutineUpdate.Count > 0 && !_hero.PermanentImmunity)
            {
                foreach (var routine in _listRoutineUpdate)
                {
                    routine.Value.OnUpdate(this, this, routine.Key);
                }
            }
        }

        private void TriggerProcessUpdateInVictoryBehavior()
        {
            if (_hero == null)
            {
                return;
            }

            // Victory routines ignore the dead flag and permanent immunity.
            if (Time.deltaTime > 0f && _listRoutineUpdateVictory.Count > 0 )
            {
                foreach (var routine in _listRoutineUpdateVictory)
                {
                    routine.Value.OnUpdateVictory(this);
                }
            }
        }

        /// <summary>
        /// Every behaviour of every equipped item gets OnInventoryManagementEnter.
        /// </summary>
        private void TriggerEnterInventoryManagementBehaviour()
        {
            foreach (var instancedItem in inventoryGrid.AllInstancedItems())
            {
                if (instancedItem.ItemData.behaviourRoutines != null &&
                    instancedItem.ItemData.behaviourRoutines.Count > 0)
                {
                    foreach (var behaviour in instancedItem.ItemData.behaviourRoutines)
                    {
                        behaviour.OnInventoryManagementEnter(instancedItem);
                    }
                }
            }
        }
        
        private void InstantiateHeroCollider()
        {
            // Only one collider entity is created per manager; later calls return early.
            if (heroColliderEntityPrefab == null || heroColliderEntity != Entity.Null)
            {
                return;
            }

            // The prefab is converted through the entity prop provider.
            var entityPrefab = EntityPropProvider.Instance.ConvertEntity(heroColliderEntityPrefab);
            
            heroColliderEntity = _entityManager.Instantiate(entityPrefab);
            // Spawned at the hero's current position.
            _entityManager.SetComponentData(heroColliderEntity, new Translation {Value = HeroPosition});
        }

        private void UpdateHeroColliderEntity()
        {
            // When the entity is missing, the early return happens only while movement exists.
            // Without movement the position update still runs.
            if (heroColliderEntity == Entity.Null && _heroMovement != null)
            {
                return;
            }
            
            _entityManager.SetComponentData(heroColliderEntity, new Translation { Value = HeroPosition });
        }

        private void InvokeOnDashingItemBehaviors(float dashingProgress)
        {
            // All dash explosion routines share one entry, and the value holds how many copies
            // there are.
            foreach (var (routine, id) in _listRoutineDash)
            {
                routine.OnDashing(this, dashingProgress, id);
            }
        }
        
        private void InvokeOnDashEndItemBehaviors()
        {
            // OnDashEnd is called once per entry, not once per copy.
            foreach (var (routine, id) in _listRoutineDash)
            {
                routine.OnDashEnd(this);
            }
        }

        private void Update()
        {
            // Nothing runs before initialization, after the game ends, while dead, or in the
            // editor state.
            if (_characterInitialized == false)
            {
                return;
            }
            
            if(gameManager.IsGameEnded)
            {
                return;
            }
            
            if (_isHeroDead)
            {
                return;
            }

            if (TAGameManager.Instance.CurrentMasterGameState == MasterGameState.Editor)
            {
                return;
            }

            // Combat runs regeneration and item update routines, and victory runs only the victory
            // routines. Debuffs, the collider and dash input run in both states.
            if (GameStateMachine.Instance.IsState(StateID.Combat) || GameStateMachine.Instance.IsState(StateID.Victory))
            {
                if (gameManager.IsGameStarted && GameStateMachine.Instance.IsState(StateID.Combat))
                {
                    RecoveryHP();
                    TriggerProcessUpdateBehavior();
                }

                if (gameManager.IsGameStarted && GameStateMachine.Instance.IsState(StateID.Victory))
                {
                    TriggerProcessUpdateInVictoryBehavior();
                }

                // Debuffs tick in both combat and victory.
                _debuffManager.Update(Time.deltaTime);

                // Keeps the collider entity on the hero.
                UpdateHeroColliderEntity();

                // The Skill button triggers the Dash action.
                if (UIGetInputRewired.Instance.GetButtonDown("Skill"))
                {
                    ActivateAction(CharacterActionID.Dash);

                    // A dash counts for the "floor without dashing" check only once the stage is
                    // ready.
                    if (_stageController.IsReady)
                    {
                        _hasDashedOnFloor = true;
                    }
                }

                // The hit cooldown only counts down in combat or victory.
                if (_heroInvulnerableTimer > 0f)
                {
                    _heroInvulnerableTimer -= Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// Removes the two variable listeners added in Awake.
        /// </summary>
        private void OnDestroy() 
        {
            _aimingMode.Changed.Unregister(OnAimingModeChange);
            _cameraShake.Changed.Unregister(OnCameraShakeChange);
        }

        public void LoadWeapon(InstancedItem item, bool emit, Action<ItemPlayerBase> OnLoadeded)
        {
            // Items that are not weapon data are ignored.
            if (item.ItemData is InventoryWeaponData weaponData)
            {
                AssetReference weaponRef = weaponData.playerPrefabRef;

                if (weaponRef == null)
                {
                    Debug.LogError("Item not setup: " + weaponData);
                    return;
                }

                if (!weaponRef.RuntimeKeyIsValid())
                {
                    Debug.LogError("Item not setup runtimeKey: " + weaponData);
                    return;
                }

                // The asynchronous instantiate is waited on synchronously, so the weapon exists
                // when this method returns.
                var operationHandle = weaponRef.InstantiateAsync(_weaponContainerTransform, false);

                operationHandle.WaitForCompletion();

                GameObject weaponInstance = operationHandle.Result;
                // The weapon sits at the container's origin.
                weaponInstance.transform.localPosition = Vector3.zero;
                weaponInstance.transform.localRotation = Quaternion.identity;
                // The notifier keeps the asset reference for the release callback.
                var notifyOnDestroy = weaponInstance.AddComponent<NotifyOnDestroy>();
                notifyOnDestroy.AssetReference = weaponRef;
                // Destroying the weapon releases its Addressables instance, which keeps reference
                // counts balanced.
                notifyOnDestroy.OnDestroyed += (reference, notifier) =>
                {
                    Addressables.ReleaseInstance(notifier.gameObject);
                }; 
                
                // Initiate item data
                ItemPlayerBase itemPlayer = weaponInstance.GetComponent<ItemPlayerBase>();
                if (itemPlayer)
                {
                    // The item data and both providers are set before injection.
                    itemPlayer.SetData(item);
                    itemPlayer.SetAnchorProvider(_anchoringManager);
                    itemPlayer.SetMountingProvider(_mountingManager);

                    // Dependencies are injected into the weapon player and its attack behaviour.
                    CoreLifetimeScope.SharedContainer.Inject(itemPlayer);

                    // Inject attack behaviors
                    AttackBehavior attackBehavior = weaponInstance.GetComponent<AttackBehavior>();
                    if (attackBehavior)
                    {
                        CoreLifetimeScope.SharedContainer.Inject(attackBehavior);
                    }

                    // The instance ID suffix makes weapon objects distinguishable in the
                    // hierarchy.
                    itemPlayer.gameObject.name += "_" + item.InstanceID;

                    // The callback runs only when a weapon player was found.
                    if (OnLoadeded is object)
                    {
                        OnLoadeded.Invoke(itemPlayer);
                    }
                }

                // With emit false, the weapon is not added to _instancedWeapons or to a mounting
                // slot; callers register it themselves through the callback.
                if (emit)
                {
                    EmitWeaponLoaded(item, itemPlayer);
                }
            }
        }

        /// <summary>
        /// Calls Shutdown on every action.
        /// </summary>
        private void ShutdownAllActions()
        {
            foreach (var chAction in characterActions)
            {
                chAction.action.Shutdown();
            }
        }

        public void ClearWeaponPlayers()
        {
            foreach (var weaponPlayer in _weaponPlayers)
            {
                // Only players that are not already shut down are destroyed. The lists are cleared
                // in every case.
                if (weaponPlayer.IsShutdown == false)
                {
                    weaponPlayer.Shutdown();
                    
                    weaponPlayer.DestroySelf();
                }
            }

            // Both lists are emptied whatever happened to each player.
            _weaponPlayers.Clear();
            _instancedWeapons.Clear();

            // The mounting slots are cleared and listeners notified.
            EmitWeaponsCleared();
        }

        /// <summary>
        /// Registers an emitted weapon for kill crediting, blocking and mounting, then raises the
        /// load event.
        /// </summary>
        private void EmitWeaponLoaded(InstancedItem item, ItemPlayerBase itemPlayer)
        {
            _instancedWeapons.Add(item);
            _weaponPlayers.Add(itemPlayer);

            _mountingManager.AddItem(item);

            eventWeaponLoaded?.Invoke(item);
        }

        /// <summary>
        /// Clears all mounting slots before raising the clear event.
        /// </summary>
        private void EmitWeaponsCleared()
        {
            _mountingManager.ClearSlots();
            eventWeaponsCleared?.Invoke();
        }

        /// <summary>
        /// Loads a weapon outside the grid through the normal emit path.
        /// </summary>
        private void TestAddWeapon(ItemID weaponID, ItemRarity tier)
        {
            InventoryItemManifest itemManifest =
                Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
            
            // An unknown ID logs and does nothing.
            var weaponData = itemManifest.GetItem(weaponID);
            if (weaponData == null)
            {
                Debug.Log("No such weapon!");
                return;
            }

            var instancedItem = new InstancedItem(weaponData, tier);
            LoadWeapon(instancedItem, true, null);
        }

        private void TestClearWeaponPlayer()
        {
            ClearWeaponPlayers();
        }

        /// <summary>
        /// Logs the stat as JSON and each stacked bonus.
        /// </summary>
        private void InspectStats()
        {
            Debug.Log(JsonUtility.ToJson(_characterStat));
            foreach (var bonus in _stackedBonuses)
            {
                Debug.Log("Stacked Powerup: " + bonus);
            }
        }

        private void InspectSetBonuse()
        {
            _tagBonusProvider.InspectBonuses();
        }

        /// <summary>
        /// Logs the built value of one stat.
        /// </summary>
        private void GetCharacterStat(PowerUpStatID powerUpStatID)
        {
            Debug.LogError(_characterStat.GetStatByID(powerUpStatID));
        }

        /// <summary>
        /// Example: entries for Common and Rare, asked for Epic, return Rare's value if Rare is the
        /// nearest lower tier present.
        /// </summary>
        public float GetTieredValue(List<TieredValue> values, ItemRarity rarity, float defaultValue)
        {
            if (values == null || values.Count == 0)
            {
                return defaultValue;
            }

            // An exact tier match wins. Otherwise lower tiers are searched downward from the
            // nearest, and the default is used when nothing matches.
            var validValue = values.Find(x => x.tier == rarity);
            if (validValue != null)
            {
                return validValue.value;
            }

            for (int i = (int)rarity - 1; i >= 0; i--)
            {
                var candidateValue = values.Find(x => (int)x.tier == i);
                if (candidateValue != null)
                {
                    return candidateValue.value;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Same lookup as GetTieredValue, returning the whole entry.
        /// </summary>
        public TieredBlockValue GetTieredBlock(List<TieredBlockValue> values, ItemRarity rarity, float defaultValue)
        {
            if (values is object && values.Count > 0)
            {

                var validValue = values.Find(x => x.tier == rarity);
                if (validValue != null)
                {
                    return validValue;
                }

                for (int i = (int)rarity - 1; i >= 0; i--)
                {
                    var candidateValue = values.Find(x => (int)x.tier == i);
                    if (candidateValue != null)
                    {
                        return candidateValue;
                    }
                }
            }

            // With no match, a zero block with no scaling is returned.
            return new TieredBlockValue()
            {
                tier = ItemRarity.Common,
                value = 0f,
                scaleID = PowerUpStatID.None,
                scale = 0f

            };
        }

        
        public TieredDamage GetTieredDamage(List<TieredDamage> values, ItemRarity rarity, float defaultValue)
        {
            // Unlike GetTieredValue, this does not check for a null list, so values must be
            // non-null.
            var validValue = values.Find(x => x.tier == rarity);
            if (validValue != null)
            {
                return validValue;
            }

            for (int i = (int)rarity - 1; i >= 0; i--)
            {
                var candidateValue = values.Find(x => (int)x.tier == i);
                if (candidateValue != null)
                {
                    return candidateValue;
                }
            }

            // With no match, the default base damage with full strength scaling is returned.
            return new TieredDamage
            {
                tier = ItemRarity.Common,
                baseDamage = defaultValue,
                strengthScale = 1f,
                dexterityScale = 0f,
                magicScale = 0f
            };
        }

        /// <summary>
        /// Mirrors the stage controller's ready flag.
        /// </summary>
        public bool IsCombatReady => _stageController.IsReady;
		
		public float GetShieldBlockValue(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            // Uses the tier entry's flat value and optional scale.
            var value = GetTieredBlock(weaponData.blockValues, rarity, 0);
            float blockValue = value.value;
            // Only ArmorPoint scaling is handled; other scale IDs add nothing.
            if (value.scaleID != PowerUpStatID.None)
            {
                if (value.scaleID == PowerUpStatID.ArmorPoint)
                {
                    blockValue += Armor * value.scale;
                }
            }

            // ShieldPlayerDamage resolvers add to the block value.
            if (instancedItem.DynamicPowerUps is object)
            {
                foreach (var dc in instancedItem.DynamicPowerUps)
                {
                    if (dc.dynamicPowerUpResolver.powerupStatID == PowerUpStatID.ShieldPlayerDamage)
                    {
                        blockValue += dc.dynamicPowerUpResolver.Resolve(this, this, dc.affectedInstancedItem, dc.sourceInstancedItem);
                    }
                }
            }

            // Bonuses cannot push the block value below the tier's base value; negative additions
            // are ignored.
            return Mathf.Max(blockValue, value.value);
        }

        
        /// <summary>
        /// The primary damage defaults to 1 when the weapon has no tiers.
        /// </summary>
        public float GetWeaponDamage(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            TieredDamage damageControl = GetTieredDamage(weaponData.damage, rarity, 1f);

            return CalcWeaponDamage(weaponData, instancedItem, damageControl);
        }
        
        /// <summary>
        /// Secondary and third damage default to 0 and take the flinch powerups.
        /// </summary>
        public float GetWeaponSecondDamage(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            TieredDamage damageControl = GetTieredDamage(weaponData.secondaryDamage, rarity, 0f);

            return CalcWeaponDamage(weaponData, instancedItem, damageControl, true);
        }

        public float GetWeaponThirdDamage(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            TieredDamage damageControl = GetTieredDamage(weaponData.thirdDamage, rarity, 0f);

            return CalcWeaponDamage(weaponData, instancedItem, damageControl, true);
        }

        
        /// <summary>
        /// Calculates damage from the provided tiered damage scaled by the character melee, projectile
        /// and magic powers, optionally adding the additional regeneration scale
        /// </summary>
        /// <param name="tieredDamage"></param>
        /// <param name="isGetAdditionalScale"></param>
        /// <returns></returns>
        public float GetScaledDamage(TieredDamage tieredDamage, bool isGetAdditionalScale = false)
        {
            // Example: base 10, strength scale 1, melee power 20 and strength increase 0.5 give
            // 20.
            var scaledDamage = tieredDamage.baseDamage;
            if (tieredDamage.strengthScale != 0f)
            {
                scaledDamage += MeleePower * tieredDamage.strengthScale * StrengthIncrease;
            }

            if (tieredDamage.dexterityScale != 0f)
            {
                scaledDamage += ProjectilePower * tieredDamage.dexterityScale * DexterityIncrease;
            }

            if (tieredDamage.magicScale != 0f)
            {
                scaledDamage += MagicPower * tieredDamage.magicScale * MagicIncrease;
            }

            // Only Regeneration additional scales are added here.
            if (isGetAdditionalScale)
            {
                foreach (var additionalScale in tieredDamage.additionalScaleList)
                {
                    if (additionalScale.additionalScaleID == PowerUpStatID.Regeneration)
                    {
                        scaledDamage += Recovery * additionalScale.additionalScale;
                    }
                }
            }
            return scaledDamage;
        }

        /// <summary>
        /// Calculates damage based on the provided tiered damage, and the damage bonus on the instancedItem.
        /// If the instanced item has powerups of type ItemStatID.Damage, these are added as well
        /// </summary>
        /// <param name="instancedItem"></param>
        /// <param name="damageControl"></param>
        /// <param name="secondDamage"></param>
        /// <returns></returns>
        private float CalcWeaponDamage(InventoryWeaponData weaponData, InstancedItem instancedItem, TieredDamage damageControl, bool secondDamage = false)
        {
            // Starts from the tier's base damage.
            var damage = damageControl.baseDamage;

            // The scales are copied so the dynamic tiered bonuses added below do not change the
            // shared item data.
            CompactTieredDamage legos = damageControl.CloneMinimal();

            // Dynamic tiered damage adds to each scale.
            if (instancedItem.DynamicTieredDamage.Count > 0)
            {
                foreach (var dynDmg in instancedItem.DynamicTieredDamage)
                {
                    legos.strengthScale +=  dynDmg.strengthScale;
                    legos.dexterityScale += dynDmg.dexterityScale;
                    legos.magicScale +=  dynDmg.magicScale;
                }
            }

            if (legos.strengthScale != 0f)
            {
                damage += MeleePower * legos.strengthScale * StrengthIncrease;
            }

            if (legos.dexterityScale != 0f)
            {
                damage += ProjectilePower * legos.dexterityScale * DexterityIncrease;
            }

            if (legos.magicScale != 0f)
            {
                damage += MagicPower * legos.magicScale * MagicIncrease;
            }

            // Additional scales read built stats plus dynamic bonuses.
            if (damageControl.HasAdditionalScale)
            {
                foreach (var additionalScale in damageControl.additionalScaleList)
                {
                    var additionalPowerupStatID = additionalScale.additionalScaleID;
                    var additionalPowerupScale = additionalScale.additionalScale;
                    var additionalPowerupBase = _characterStat.GetStatByID(additionalPowerupStatID);
                    
                    additionalPowerupBase = ResolveDynamic(additionalPowerupBase, additionalPowerupStatID);

                    damage += additionalPowerupBase * additionalPowerupScale;
                }
            }

            // A Damage powerup is used first; flinch value applies only without one, and flinch
            // chance only without either, both only for secondary damage.
            if (instancedItem.PowerUps != null)
            {
                var damageIndex = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.Damage);
                var flinchValueIndex = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.FlinchDamageValue);
                var flinchChanceIndex = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.FlinchDamageChance);

                //Add powerup of type Damage to the damage base
                if (damageIndex != -1)
                {
                    damage += instancedItem.PowerUps[damageIndex].value;
                }
                else if (flinchValueIndex != -1)
                {
                    if (secondDamage)
                    {
                        damage += instancedItem.PowerUps[flinchValueIndex].value;
                    }
                }
                else if (flinchChanceIndex != -1)
                {
                    if (secondDamage)
                    {
                        damage += damage * instancedItem.PowerUps[flinchChanceIndex].value;
                    }
                }
            }
            
            // Damage resolvers apply only to the primary damage.
            if (!secondDamage && instancedItem.DynamicPowerUps != null)
            {
                foreach (var dc in instancedItem.DynamicPowerUps)
                {
                    if (dc.dynamicPowerUpResolver.powerupStatID == PowerUpStatID.Damage)
                    {
                        damage += dc.dynamicPowerUpResolver.Resolve(this, this, dc.affectedInstancedItem, dc.sourceInstancedItem);
                    }
                }
            }
            
            // Flat item bonus before the reduction below.
            damage += instancedItem.DamageBonus;
            // Reduction is a percentage truncated to whole damage. 47 damage with 10 percent
            // reduction loses 4, leaving 43.
            damage -= (int)(damage * (instancedItem.DamageReduced * 0.01f));

            var perkPowerUpBonus = 0f;
            // Perk bonus for Damage on this weapon, 0 when none applies.
            _characterData.TryGetPerkPowerupBonus(ItemStatID.Damage, instancedItem, weaponData, out perkPowerUpBonus);

            // Apply character damage bonus
            damage *= 1f + ResolveDynamic(_characterStat.GetStatByID(PowerUpStatID.Damage) + perkPowerUpBonus, PowerUpStatID.Damage) * statScalingConfig.damageIncrease;

            if (instancedItem.DamageBonusPerKill > 0f)
            {
                // The kill bonus is truncated to whole damage: 0.3 per kill with 7 kills adds 2.
                damage += (int)(instancedItem.DamageBonusPerKill * instancedItem.KillCount);
            }

            // Percentage bonuses from resolvers, temporary powerups, debuffs and the item's ratio
            // are summed here.
            float percentageBonus = 0f;
            if (instancedItem.DynamicPowerUps is object)
            {
                foreach (var dync in instancedItem.DynamicPowerUps)
                {
                    // Additional primary bonuses add their raw value; percent resolvers add their
                    // resolved value.
                    if (dync.dynamicPowerUpResolver.powerupStatID == PowerUpStatID.AdditionalPrimaryDamageBonus)
                    {
                        percentageBonus += dync.dynamicPowerUpResolver.value;
                    }
                    if (dync.dynamicPowerUpResolver.powerupStatID == PowerUpStatID.PrimaryDamagePercentBonus)
                    {
                        percentageBonus += dync.dynamicPowerUpResolver.Resolve(this, this, dync.affectedInstancedItem,
                            dync.sourceInstancedItem);
                    }
                }
            }
            
            // Temporary Damage powerups count as percentage bonuses.
            if (_temporalPowerups.Count > 0)
            {
                foreach (var tp in _temporalPowerups)
                {
                    var ttp = tp;
                    if (ttp.powerup.powerupStatID == PowerUpStatID.Damage)
                    {
                        percentageBonus += ttp.powerup.value * statScalingConfig.damageIncrease;
                    }
                }
            }

            percentageBonus += _debuffManager.GetPowerupBonus(PowerUpStatID.Damage) * statScalingConfig.damageIncrease;

            percentageBonus += instancedItem.DamageRatioBonus * statScalingConfig.damageIncrease;

            // All percentage bonuses add together and multiply once at the end. For example, 0.2
            // plus 0.1 gives 1.3 times the damage.
            return damage * (1f + percentageBonus);
        }

        /// <summary>
        /// Applies only the Damage stat with dynamic bonuses, without perks or item bonuses.
        /// </summary>
        public float GetAppliedDamage(float damage)
        {
            damage *= 1f + ResolveDynamic(_characterStat.damage, PowerUpStatID.Damage) * statScalingConfig.damageIncrease;

            return damage;
        }

        /// <summary>
        /// Add up bonus from powerups that are of type dynamic or "ItemStatID.DynamicStat"
        /// </summary>
        public float ResolveDynamic(float statValue, PowerUpStatID statID)
        {
            // Starts from the given value and adds every dynamic source for that stat.
            float resolved = statValue;

            // This adds three sources: cached resolvers that modify the character stat
            // dynamically, DYNAMIC_RESOLVER_POWERUP perks, and values stored in
            // _resolveDynamicRuntime by ResolveItemDynamicPowerUp.
            foreach (var resolver in _resolverCacheMCSD)
            {
                // Resolved again on every call, so values follow current game state.
                if (resolver.dynamicPowerUpResolver.powerupStatID == statID)
                {
                    float value = resolver.dynamicPowerUpResolver.Resolve(
                        this,
                        this,
                        resolver.affectedInstancedItem,
                        resolver.sourceInstancedItem
                    );
                    resolved += value;
                }
            }

            foreach (var perk in _characterData.perks)
            {
                if (perk.perkType == CharacterPerk.PerkType.DYNAMIC_RESOLVER_POWERUP)
                {
                    if (perk.powerupStatID == statID)
                    {
                        var value = perk.resolver.Resolve(
                            this,
                            this,
                            null,
                            null
                        );
                        resolved += value;
                    }
                }
            }

            if (_resolveDynamicRuntime.TryGetValue(statID, out var v))
            {
                resolved += v;
            }

            return resolved;
        }

        /// <summary>
        /// Item-driven armor, after conversions and nullify perks.
        /// </summary>
        public float ResolveDynamicArmor()
        {
            return ResolveItemDynamicPowerUp(PowerUpStatID.ArmorPoint);
        }
        
        public float ResolveDynamicBigger()
        {
            return ResolveItemDynamicPowerUp(PowerUpStatID.Bigger);
        }
        
        /// <summary>
        /// Sums item dynamic powerups for a stat that do not modify the character stat, then
        /// applies convert, nullify and ratio-scale perks.
        /// </summary>
        private float ResolveItemDynamicPowerUp(PowerUpStatID powerupStatID)
        {
            var resolved = 0f;
            // Delayed resolvers are set aside so convert-stat perks can take their ratio share
            // from each value separately.
            var runtimeExecuteList = new List<DynamicPowerUpResolverBase>();
            List<DynamicConvertStatToStat> conversers = new List<DynamicConvertStatToStat>();

            foreach (var instancedItem in inventoryGrid.AllInstancedItems())
            {
                if (instancedItem.DynamicPowerUps != null)
                {
                    foreach (var dyc in instancedItem.DynamicPowerUps)
                    {
                        // Resolvers that modify the character stat are handled in RebuildStat, not
                        // here.
                        if (dyc.dynamicPowerUpResolver.powerupStatID == powerupStatID &&
                            dyc.dynamicPowerUpResolver.ModifyCharacterStat == false)
                        {
                            if (dyc.dynamicPowerUpResolver.isDelayModifyCharacterStat == false)
                            {
                                var e = dyc.dynamicPowerUpResolver.Resolve(this, this, dyc.affectedInstancedItem, dyc.sourceInstancedItem);
                                resolved += e;
                            }
                            else
                            {
                                // Delayed resolvers are evaluated after the convert perks are
                                // known.
                                runtimeExecuteList.Add(dyc);
                            }
                        }
                    }
                }
            }

            if (_characterData != null)
            {
                foreach (var perk in _characterData.perks)
                {
                    if (perk.perkType == CharacterPerk.PerkType.CONVERT_STAT_TO_STAT)
                    {
                        if (perk.resolver is DynamicConvertStatToStat conv && conv.powerUpStatIDToConvert == powerupStatID)
                        {
                            // A conversion moves Ratio of the stat into the target stat; the
                            // target's share is stored in _resolveDynamicRuntime.
                            var value = resolved * conv.Ratio;
                            var powerupByRatio = conv.Resolve(resolved);

                            resolved -= value;
                            _resolveDynamicRuntime[conv.powerupStatID] = powerupByRatio;
                            conversers.Add(conv);
                        }
                    }
                    else if (perk.perkType == CharacterPerk.PerkType.NULLIFY_POWERUP)
                    {
                        if (perk.powerupStatID == powerupStatID)
                        {
                            // A nullify perk drops the whole item contribution to zero, even after
                            // conversions have been recorded.
                            return 0f;
                        }
                    }
                }
            }

            if (runtimeExecuteList.Count > 0)
            {
                // Cache value
                Dictionary<DynamicPowerUpResolver, float> dynamicPowerupResolveValueCache =
                    new Dictionary<DynamicPowerUpResolver, float>();

                foreach (var item in runtimeExecuteList)
                {
                    float value = 0f;
                    // Can get cache value
                    // This is skip value check against the ratio
                    if (dynamicPowerupResolveValueCache.TryGetValue(item.dynamicPowerUpResolver, out float cacheValue))
                    {
                        value = cacheValue;
                    }
                    else
                    {
                        var passValue = item.dynamicPowerUpResolver.Resolve(
                            this,
                            this,
                            item.affectedInstancedItem,
                            item.sourceInstancedItem);
                        dynamicPowerupResolveValueCache[item.dynamicPowerUpResolver] = passValue;
                        value = passValue;
                    }

                    // Each conversion takes its ratio from every delayed value.
                    foreach (var conv in conversers)
                    {
                        if (conv.powerUpStatIDToConvert == powerupStatID)
                        {
                            var convValue = value * conv.Ratio;
                            var powerupByRatio = conv.Resolve(value);

                            // Delayed values add to a conversion entry only if one already exists
                            // for the target stat.
                            if (_resolveDynamicRuntime.TryGetValue(conv.powerupStatID, out var dsaf))
                            {
                                _resolveDynamicRuntime[conv.powerupStatID] = powerupByRatio + dsaf;
                            }
                            value -= convValue;
                        }
                    }
                    // Delayed values add after their conversion share is removed.
                    resolved += value;
                }
            }
            
            if (_characterData != null)
            {
                foreach (var perk in _characterData.perks)
                {
                    if (perk.perkType == CharacterPerk.PerkType.DYNAMIC_POWERUP)
                    {
                        if (perk.secondaryStatID == powerupStatID &&
                            perk.dynamicStatID == DynamicStatID.PowerupRatioScale)
                        {
                            // Ratio-scaled perks that read this stat get their contribution stored
                            // for ResolveDynamic to pick up. For example, 20 resolved with value 1
                            // and secondaryValue 10 stores 2.
                            _resolveDynamicRuntime[perk.powerupStatID] = resolved * perk.value / perk.secondaryValue;
                        }
                    }
                }
            }

            // The value that remains after conversions.
            return resolved;
        }

        private void BonusGoldLifeLeech(int instancedItemID)
        {
            // Local total that shadows the gold field.
            int gold = 0;
            foreach (var instancedItem in inventoryGrid.AllInstancedItems())
            {
                bool isInside = false;
                // A leech from a component counts for the parent item; an item without components
                // matches on its own id.
                if (instancedItem.Components != null && instancedItem.Components.Count > 0)
                {
                    foreach (var ci in instancedItem.Components)
                    {
                        if (ci.InstanceID == instancedItemID)
                        {
                            isInside = true;
                            break;
                        }
                    }
                }
                else
                {
                    if (instancedItem.InstanceID == instancedItemID)
                    {
                        isInside = true;
                    }
                }

                if (isInside && instancedItem.PowerUps != null)
                {
                    var index = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.FlinchGold);
                    if (index != -1)
                    {
                        // Each FlinchGold value is rounded to whole gold.
                        gold += Mathf.RoundToInt(instancedItem.PowerUps[index].value);
                    }
                }

                // Context powerups from every item's data pay gold on any leech, whichever item
                // leeched.
                if (instancedItem.ItemData.contextItemPowerups != null)
                {
                    var index = instancedItem.ItemData.contextItemPowerups.FindIndex(x => x.itemStatID == ItemStatID.FlinchGold);
                    if (index != -1)
                    {
                        gold += Mathf.RoundToInt(instancedItem.ItemData.contextItemPowerups[index].value);
                    }
                }
            }

            // Gold is added only when positive, through AddGold with its multipliers.
            if (gold > 0)
            {
                AddGold(gold);
            }
        }

        public float GetWeaponAttackSecondarySpeed(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            // Falls back to the primary attack speed when no secondary speed entry exists.
            if (InventoryItemData.GetKeyedTieredValue(weaponData.secondaryStats, rarity, ItemStatID.Speed, out float speed))
            {
                return _CalculateRealAttackSpeed(weaponData, instancedItem, speed);
            }
            else
            {
                Debug.LogWarning("Weapon does not have secondary attack speed:" + weaponData);
                return GetWeaponAttackSpeed(weaponData, rarity, instancedItem);
            }
        }

        public float GetWeaponAttackSpeed(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            // With the synergize perk, every weapon uses the slowest weapon's interval.
            if (AllWeaponUsesAttackSpeedOfTheSlowestWeapon && _slowestWeaponCached != null)
            {
                var w = _slowestWeaponCached.ItemData as InventoryWeaponData;
                float speed =  GetTieredValue(w.attackSpeed, _slowestWeaponCached.Rarity, 1f);
                return _CalculateRealAttackSpeed(w, _slowestWeaponCached, speed);
            }

            // Otherwise the weapon's own tier speed, defaulting to 1.
            float defaultSpeed = GetTieredValue(weaponData.attackSpeed, rarity, 1f);
            return _CalculateRealAttackSpeed(weaponData, instancedItem, defaultSpeed);
        }

        public float GetWeaponCooldownShield(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            // Reads the tier by the item's rarity, not the rarity argument.
            var speed = InventoryItemData.GetTieredValue(weaponData.attackSpeed, instancedItem.Rarity, 1f);

            // With zero recovery the base cooldown is used unchanged, with no minimum applied.
            if (Recovery == 0)
            {
                return speed;
            }

            var realAttackSpeed = Recovery * statScalingConfig.shieldPowerupScale;

            // The bonus is floored at -99 so the divisor 100 + bonus stays at least 1.
            if (realAttackSpeed < -99f)
            {
                realAttackSpeed = -99f;
            }

            // Cooldown example: a base of 2 with a bonus of 100 gives 2 × 100/200 = 1, but never
            // less than minCooldownShield.
            return Mathf.Max(speed * 100f / (100f + realAttackSpeed), statScalingConfig.minCooldownShield);
        }

        private float _CalculateRealAttackSpeed(InventoryWeaponData weaponData, InstancedItem instancedItem, float speed)
        {
            var powerUpBonus = 0f;

            // Item bonus, Speed powerup, perk bonus, attack speed resolvers and kills all add into
            // one bonus.
            powerUpBonus += instancedItem.AttackSpeedBonus;

            if (instancedItem.PowerUps != null)
            {
                var index = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.Speed);
                if (index != -1)
                {
                    powerUpBonus += instancedItem.PowerUps[index].value;
                }
            }

            if (_characterData.TryGetPerkPowerupBonus(ItemStatID.Speed, instancedItem, weaponData, out var perkPowerUpBonus))
            {
                powerUpBonus += perkPowerUpBonus;
            }
            
            if (instancedItem.DynamicPowerUps != null)
            {
                foreach (var dyc in instancedItem.DynamicPowerUps)
                {
                    if (dyc.dynamicPowerUpResolver.itemStatID == ItemStatID.AttackSpeed)
                    {
                        powerUpBonus += dyc.dynamicPowerUpResolver.Resolve(this, this, dyc.affectedInstancedItem, dyc.sourceInstancedItem);
                    }
                }
            }

            if (instancedItem.AttackSpeedBonusPerKill > 0)
            {
                // The per-kill bonus is truncated: 0.3 per kill with 7 kills adds 2.
                powerUpBonus += (int)(instancedItem.AttackSpeedBonusPerKill * instancedItem.KillCount);
            }
            
            // The character's attack speed with dynamic bonuses joins the item bonus.
            float finalPowerupBonus = ResolveDynamic(_characterStat.attackSpeed, PowerUpStatID.AttackSpeed) + powerUpBonus;

            // The bonus is floored at -99 so the divisor cannot reach zero or go negative.
            if (finalPowerupBonus < -99f)
            {
                finalPowerupBonus = -99f;
            }

            // Speed here is an interval. A bonus of 50 turns 1.5 into 1.0, and the floor applied
            // depends on whether the base is above the hyper-fast threshold.
            return Mathf.Max(speed * 100f / (100f + finalPowerupBonus), speed > statScalingConfig.hyperFastWeaponSpeedThreshold ? statScalingConfig.minAttackSpeed :  statScalingConfig.minAttackSpeedForHyperFastWeapon);
        }

        /// <summary>
        /// Example: max 1, step 0.1 and 4 weapons give 0.7, unless that is below dc.min.
        /// </summary>
        public float GetWeaponTargetFindingDelay(InventoryWeaponData weaponData, ItemRarity rarity)
        {
            GameConfig.ProximitySpotFindingDelayConfig dc = _gameConfig.proximitySpotFindingDelay;
            // The target search delay shrinks by reduceStep for each loaded weapon after the
            // first, down to dc.min.
            float val = dc.max - (WeaponCount - 1) * dc.reduceStep;
            return Mathf.Max(dc.min, val);
        }

        public float GetWeaponRange(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            // Tier range defaults to 20.
            var baseRange = GetTieredValue(weaponData.range, rarity, 20f);
            var powerUpBonus = 0f;
            
            if (instancedItem.PowerUps != null)
            {
                var index = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.Range);
                if (index != -1)
                {
                    powerUpBonus += instancedItem.PowerUps[index].value;
                }
            }

            if (_characterData.TryGetPerkPowerupBonus(ItemStatID.Range, instancedItem, weaponData, out var perkPowerUpBonus))
            {
                powerUpBonus += perkPowerUpBonus;
            }

            if (instancedItem.DynamicPowerUps != null)
            {
                foreach (var dyc in instancedItem.DynamicPowerUps)
                {
                    if (dyc.dynamicPowerUpResolver.itemStatID == ItemStatID.Range)
                    {
                        powerUpBonus += dyc.dynamicPowerUpResolver.Resolve(this, this, dyc.affectedInstancedItem,
                            dyc.sourceInstancedItem);
                    }
                }
            }

            // Item and perk bonuses plus the scaled range stat.
            float range = powerUpBonus + _characterStat.range * statScalingConfig.rangeIncrease;
            if (_dpsTracker.IsMeleeWeapon(weaponData.ItemID))
            {
                // For melee weapons, range beyond the threshold is scaled by the upper factor.
                // With threshold 50 and scale 0.5, a range of 70 becomes 60.
                range = Math.Min(range, statScalingConfig.rangeRemapMeleeWeaponThreshold) + Math.Max(range - statScalingConfig.rangeRemapMeleeWeaponThreshold, 0) * statScalingConfig.rangeRemapMeleeWeaponUpperScale;
            }
            // The tier range is added after any melee remap.
            range += baseRange;
            // The result is converted to world units at one tenth of the stat scale.
            return range * 0.1f;
        }

        public float GetWeaponKnockback(InventoryWeaponData weaponData, ItemRarity rarity)
        {
            // Tier knockback plus the scaled knockback stat.
            return GetTieredValue(weaponData.knockback, rarity, 0f) + _characterStat.knockback * statScalingConfig.knockbackIncrease;
        }

        public float GetWeaponAreaOfEffect(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            // Example: tier 2 plus a flat 1 gives 3; a 0.5 percentage makes 4.5; an area stat of
            // 10 at 0.01 multiplies by 1.1 for 4.95.
            float damage = GetTieredValue(weaponData.areaOfEffect, rarity, 0f);
            float dareBonus = 0f;

            if (instancedItem.PowerUps != null)
            {
                var index = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.AreaOfEffect);
                if (index != -1)
                {
                    damage += instancedItem.PowerUps[index].value;
                }
            }
            
            if (instancedItem.PowerUps != null)
            {
                var index = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.PercentageAOE);
                if (index != -1)
                {
                    // The percentage AOE bonus applies after the flat AOE bonus has been added.
                    damage += damage * instancedItem.PowerUps[index].value;
                }
            }

            // FlinchDazedValue adds to the area stat multiplier.
            if (instancedItem.PowerUps != null)
            {
                var index = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.FlinchDazedValue);
                if (index != -1)
                {
                    dareBonus += instancedItem.PowerUps[index].value;
                }
            }

            return damage * (1f + (_characterStat.areaOfEffect + dareBonus) * statScalingConfig.areaOfEffectIncrease);
        }

        public float GetWeaponOriginalCritChance(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            var crit = GetTieredValue(weaponData.critChance, rarity, 0f);
            var perkPowerUpBonus = 0f;
            
            // Perk bonus for crit on this weapon.
            _characterData.TryGetPerkPowerupBonus(ItemStatID.Crit, instancedItem, weaponData, out perkPowerUpBonus);

            var itemPowerUpBonus = 0f;
            
            if (instancedItem.PowerUps != null)
            {
                var index = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.Crit);
                if (index != -1)
                {
                    itemPowerUpBonus += instancedItem.PowerUps[index].value;
                }
            }

            // Tier crit and item crit are raw; stat crit and the perk bonus are scaled by the
            // config.
            return crit + itemPowerUpBonus + (ResolveDynamic(_characterStat.critChance, PowerUpStatID.CritChance) + perkPowerUpBonus) * statScalingConfig.critChanceIncrease;
        }
        
        public float GetWeaponCritChance(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            // A fixed stat set during RebuildStat replaces the computed crit chance entirely.
            if (_fixedStats.TryGetValue(PowerUpStatID.CritChance, out var fv))
            {
                return fv;
            }
            return GetWeaponOriginalCritChance(weaponData, rarity, instancedItem);
        }

        public float GetWeaponSuperCritChance(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            if (AllowSuperCrit == false)
            {
                return 0f;
            }
            // Super crit scales the unfixed crit chance.
            return GetWeaponOriginalCritChance(weaponData, rarity, instancedItem) * statScalingConfig.superCritChanceMultiplier;
        }

        public float GetWeaponProcChance(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            // Missing proc chance counts as 0.
            if (!InventoryItemData.GetKeyedTieredValue(weaponData.secondaryStats, rarity, ItemStatID.ProcChance, out float proc))
            {
                proc = 0;
            }

            if (instancedItem.PowerUps != null)
            {
                var index = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.ProcChance);
                if (index != -1)
                {
                    proc += instancedItem.PowerUps[index].value;
                }
            }

            return proc;
        }

        public float GetWeaponCritModifier(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            // Scaled crit power plus the tier modifier, defaulting to 1.
            var modifier = ResolveDynamic(_characterStat.critModifier, PowerUpStatID.CritPower) * statScalingConfig.critModifierIncrease + GetTieredValue(weaponData.critModifier, rarity, 1f);

            if (instancedItem.PowerUps != null)
            {
                var index = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.CritModifier);
                if (index != -1)
                {
                    modifier += instancedItem.PowerUps[index].value;
                }
            }

            if (instancedItem.DynamicPowerUps != null)
            {
                foreach (var dyc in instancedItem.DynamicPowerUps)
                {
                    if (dyc.dynamicPowerUpResolver.itemStatID == ItemStatID.CritModifier)
                    {
                        modifier += dyc.dynamicPowerUpResolver.Resolve(this, this, dyc.affectedInstancedItem, dyc.sourceInstancedItem);
                    }
                }
            }

            return modifier;
        }

        public float GetWeaponSuperCritModifier(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            if (AllowSuperCrit == false)
            {
                return 0f;
            }
            // Super crit scales the full crit modifier.
            return GetWeaponCritModifier(weaponData, rarity, instancedItem) * statScalingConfig.superCritModifierMultiplier;
        }

        /// <summary>
        /// Any nonzero character stat switches pierce handling to the stat.
        /// </summary>
        public bool UseCharacterStatPierceDamage => _characterStat.GetStatByID(PowerUpStatID.PierceDamageReduce) != 0;

        public float GetWeaponPierceDamageReduce(InstancedItem instancedItem)
        {
            // A nonzero character stat replaces every per-weapon pierce setting.
            if (UseCharacterStatPierceDamage)
            {
                return _characterStat.GetStatByID(PowerUpStatID.PierceDamageReduce) / 100f;
            }
            
            // This should be only be weapon powerups, so neglect ItemData.powerups.
            if (InventoryItemData.GetKeyedTieredValue((instancedItem.ItemData as InventoryWeaponData)?.secondaryStats,
                instancedItem.Rarity, ItemStatID.PierceDamageBonus, out var e))
            {
                // A pierce bonus entry returns a negative reduction.
                return -e/100;
            }
            // Flinch percentages from powerups and secondary stats add onto the config base.
            var residue = statScalingConfig.pierceDamageReduce;
            foreach (var powerup in instancedItem.PowerUps)
            {
                if (powerup.itemStatID == ItemStatID.FlinchPercentage)
                {
                    residue += powerup.value;
                }
            }
            InventoryItemData.GetKeyedTieredValue((instancedItem.ItemData as InventoryWeaponData)?.secondaryStats,
                instancedItem.Rarity, ItemStatID.FlinchPercentage, out var b);
            residue += b;
            // The result stays between the config value and zero, then is divided by 100.
            return Mathf.Clamp(residue, statScalingConfig.pierceDamageReduce, 0) / 100f;
        }

        public float GetWeaponLifeStealChance(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            // Tier lifesteal plus item, perk and resolver bonuses.
            var chance = GetTieredValue(weaponData.lifeSteal, rarity, 0f);

            if (instancedItem.PowerUps != null)
            {
                var index = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.LifeSteal);
                if (index != -1)
                {
                    chance += instancedItem.PowerUps[index].value;
                }
            }

            if (_characterData.TryGetPerkPowerupBonus(ItemStatID.LifeSteal, instancedItem, weaponData, out var perkPowerUpBonus))
            {
                chance += perkPowerUpBonus * statScalingConfig.lifeStealChanceIncrease;
            }
            
            if (instancedItem.DynamicPowerUps != null)
            {
                foreach (var dyc in instancedItem.DynamicPowerUps)
                {
                    if (dyc.dynamicPowerUpResolver.powerupStatID == PowerUpStatID.LifeSteal)
                    {
                        chance += dyc.dynamicPowerUpResolver.Resolve(this, this, dyc.affectedInstancedItem,
                            dyc.sourceInstancedItem);
                    }
                }
            }

            // The character's lifesteal with dynamic bonuses is scaled by the config.
            return chance + ResolveDynamic(_characterStat.lifeSteal, PowerUpStatID.LifeSteal) * statScalingConfig.lifeStealChanceIncrease;
        }

        public SplineShapeData GetSplineShapeData(SplineShapeID splineShapeID)
        {
            return weaponSplineShapeManifest.GetSplineShapeData(splineShapeID);
        }

        public Transform GetWeaponSplineContainer()
        {
            return weaponSplineContainerTransform;
        }

        /// <summary>
        /// Hides the mounted item during its action.
        /// </summary>
        public void ItemActionBegin(InstancedItem item)
        {
            _mountingManager.HideItem(item);
        }

        /// <summary>
        /// Shows the mounted item after its action.
        /// </summary>
        public void ItemActionEnd(InstancedItem item)
        {
            _mountingManager.ShowItem(item);
        }

        public IMountingSlot GetMountingSlot(InstancedItem item)
        {
            return _mountingManager.GetSlot(item);
        }

        /// <summary>
        /// Status changes update both the mounting display and cooldown-bound debuffs.
        /// </summary>
        public void ItemPlayStatusChanged(InstancedItem item, ItemPlayStatus status)
        {
            _mountingManager.UpdateItemStatus(item, status);
            _debuffManager.UpdateDebuffDuringCooldowns(item, status);
        }

        public void GetWeaponPowerUps(InstancedItem instancedItem, out List<ItemPowerUp> itemPowerUps,
            out List<DynamicPowerUpResolverBase> dynamicPowerUps)
        {
            // Drops the tier powerup output.
            inventoryGrid.GetItemPowerUps(instancedItem, out itemPowerUps, out dynamicPowerUps, out _);
        }

        public float GetWeaponProjectiles(InventoryWeaponData weaponData, ItemRarity rarity, InstancedItem instancedItem)
        {
            var base_value = 0f;

            // Base projectile count from the item's intrinsic stat.
            instancedItem.GetIntrinsicStat(ItemStatID.NumberProjectiles, out base_value);

            var upgrade_bonus = 0f;

            if (instancedItem.PowerUps != null)
            {
                var index = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.NumberProjectiles);
                if (index != -1)
                {
                    upgrade_bonus += instancedItem.PowerUps[index].value;
                }
            }

            return base_value + upgrade_bonus;
        }

        public CharacterStat CharacterStat => _characterStat;

        public NativeList<float3> NearestPriorityTargets(int priority, float minDistance, float maxDistance,
            int maxResults = 0, Allocator allocatorType = Allocator.Temp)
        {
            // Regular mode searches all directions.
            if (_controlMode == CharacterControlMode.Regular)
            {
                return ProximitySystem.NearestPriorityTargets(priority, minDistance, maxDistance, null, maxResults, allocatorType);
            }
            // In non-regular modes, targets are limited to a 45-degree angle around the hero's
            // facing.
            var pos = HeroPosition3;
            // Other modes filter targets to the hero's facing.
            float3 forward = HeroTransform.forward;
            return ProximitySystem.NearestPriorityTargets(priority, minDistance, maxDistance,
                loc => VectorKit.IsOutOfSight(pos, forward, loc, 45 * Mathf.Deg2Rad) == false, maxResults, allocatorType);
        }

        public NativeList<CachedTarget> NearestPriorityCachedTargets(int priority, float minDistance, float maxDistance,
            int maxResults = 0, Allocator allocatorType = Allocator.Temp)
        {
            if (_controlMode == CharacterControlMode.Regular)
            {
                return ProximitySystem.NearestPriorityCachedTargets(priority, minDistance, maxDistance, null, maxResults, allocatorType);
            }
            var pos = HeroPosition3;
            float3 forward = HeroTransform.forward;
            return ProximitySystem.NearestPriorityCachedTargets(priority, minDistance, maxDistance,
                loc => VectorKit.IsOutOfSight(pos, forward, loc, 45 * Mathf.Deg2Rad) == false, maxResults, allocatorType);
        }
        
        /// <summary>
        /// Example: a default life of 2 with a cooldown of 1 gives a life of 0.8.
        /// </summary>
        public void AddProximitySpot(Vector3 position, float radius, int priority, float maxCooldown)
        {
            ProximitySystem.AddPrioritySpot(new PrioritySpot
            {
                center = position,
                radius = radius * _gameConfig.proximitySpotScale,
                priority = priority,
                life = Mathf.Min(_gameConfig.proximitySpotDefaultLife, 0.8f * maxCooldown)
            });
        }

        public NativeList<Target> NearestTargetsAroundLocation(float3 location, float minRadius, float radius, int targetCount)
        {
            // Randomness is seeded from the location.
            return ProximitySystem.GetRandomTargets(location.GetUSeed(), location, minRadius, radius, targetCount, true);
        }

        /// <summary>
        /// Save game progress.
        /// </summary>
        public SerializableGameProgress CreateSaveProgress()
        {
            // Saves the grid and the run counters; health and stats are not saved.
            return new SerializableGameProgress()
            {
                inventoryData = inventoryGrid.Serialize(),
                characterData = new SerializableCharacterData()
                {
                    characterID = _characterData.characterID,
                    experience = experience,
                    gold = gold,
                    metaCurrency = _metaCurrencyInRun,
                    inventoryPoints = new List<int>(inventoryPoints),
                    level = characterLevel
                }
            };
        }

        public void ImportSaveProgress(SerializableGameProgress saveProgress)
        {
            // The grid is restored before the character counters.
            inventoryGrid.Deserialize(saveProgress.inventoryData);
            ImportSaveData(saveProgress.characterData);

            // Shop and temporary inventory are resolved here and reset for the restored grid.
            _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            _shopItem3DProvider.ResetPosition(true);
            _shopItem3DProvider.HandleOnExpansion();
            _inventoryTemporary.ResetTransformPosition();
            _inventoryTemporary.HandleOnExpansion();
        }

        private void ImportSaveData(SerializableCharacterData characterData)
        {
            // Counters are replaced as saved and listeners are notified.
            experience = characterData.experience;
            gold = characterData.gold;
            _metaCurrencyInRun = characterData.metaCurrency;

            inventoryPoints.Clear();
            inventoryPoints.AddRange(characterData.inventoryPoints);

            characterLevel = characterData.level;

            eventExperienceUpdated?.Invoke();
            eventCharacterGoldUpdated?.Invoke(gold);
            eventCharacterMetaCurrencyUpdated?.Invoke(_metaCurrencyInRun);
            eventInventoryPointsUpdated?.Invoke();
            eventCharacterLevelUpdated?.Invoke();
        }

        public bool IsTwinStickMode => _controlMode == CharacterControlMode.TwinStick;

        public CharacterControlMode CharacterControlMode => _controlMode;

        public void Reset()
        {
            // Resets all run counters; requires _characterStat for the starting gold.
            _tagBonusProvider.Clear();

            _heroInvulnerableTimer = 0f;
            
            _bonusHealth = 0;
            _attackNullifyCount = 0;
            _overheal = 0;

            characterLevel = 1;
            experience = 0;
            inventoryPoints.Clear();

            // Starting gold comes from the current stat.
            gold = _characterStat.goldStart;
            goldFractional = 0f;
            _metaCurrencyInRun = 0;
            _isHeroDead = false;
            _isMovementLocked = false;

            _bonusInventoryPoint = 0;

            _dodgeTime = 0f;
            _dodgeCountPerFloor = 0;

            // Marks initial items as set up.
            _initialItemSetup = true;
            _takeDamaged = 0;
            countFloorTakeNoDamage = 0;
            _levelExpModifier = 1f;
            _sentCollectorEndLevelEvent = false;
        }

        /// <summary>
        /// Stats fixed by resolvers during the last rebuild.
        /// </summary>
        private Dictionary<PowerUpStatID, float> _fixedStats = new Dictionary<PowerUpStatID, float>();

        private GameControlState _inputMode;

        /// <summary>
        /// Set by the input system; CurrentAimingTarget reads it.
        /// </summary>
        public GameControlState InputMode
        {
            get => _inputMode;
            set
            {
                _inputMode = value;
            }
        }

        private Vector2 _gamepadAimAxis = Vector2.zero;

        public Vector2 GamepadAimAxis
        {
            get { return _gamepadAimAxis; }
            set
            {
                _gamepadAimAxis = value;
                // The normalized copy is only checked for zero.
                _gamepadAimAxisNormalized = _gamepadAimAxis.normalized;
            }
        }

        private Vector2 _gamepadAimAxisNormalized;

        /// <summary>
        /// Gamepad aim points one axis length from the hero, rotated by the camera offset; without
        /// input it points forward.
        /// </summary>
        public Vector3 CurrentAimingTarget
        {
            get
            {
                if (_inputMode == GameControlState.Gamepad)
                {
                    if (_gamepadAimAxisNormalized != Vector2.zero)
                    {
                        // Raw axis values are used, so a half-pushed stick aims closer.
                        float x = _gamepadAimAxis.x;
                        float y = _gamepadAimAxis.y;
                        
                        Vector3 direction = Vector3.zero;
                        direction += Vector3.forward * y;
                        direction += Vector3.right * x;
                        float rawDirectionOffset = _heroMovement.GetDirectionOffset();
                        // Rotates the stick direction by the camera's offset.
                        direction = Quaternion.Euler(0, -rawDirectionOffset, 0) * direction;
                        
                        return (_heroMovement.transform.position + direction).ToPinnedY();
                    }
                    else
                    {
                        var heroTransform = _heroMovement.transform;
                        return (heroTransform.position + heroTransform.forward).ToPinnedY();
                    }
                }
                else
                {
                    // A joystick as last controller aims forward.
                    if (UIGetInputRewired.Instance.LastActiveControllerType() == ControllerType.Joystick)
                    {
                        var heroTransform = _heroMovement.transform;
                        return (heroTransform.position + heroTransform.forward).ToPinnedY();
                    }
                }

                // Otherwise the movement component's look target.
                return _heroMovement.GetCurrentLookTargetWorldPosition();
            }
        }

        private void CreateLevelLandmark()
        {
            // Clears old landmarks before rebuilding.
            levelLandmark.Clear();

            if (!_characterInitialized)
            {
                return;
            }

            if (_characterData.HasPerk(CharacterPerk.PerkType.EXPERIENCE_LANDMARK, out var landmark))
            {
                // Landmarks repeat every interval levels, starting at interval + 1. With interval
                // 5 they fall at levels 6, 11, 16, up to 50 entries.
                int interval = Mathf.RoundToInt(landmark.value);
                int counter = interval + 1;
                for (int i = 0; i < 50; i++)
                {
                    levelLandmark.Add(new LevelLandMark()
                    {
                        level = counter,
                        inventoryPoint = 1
                    });
                    
                    counter += interval;
                }
            }

            // SmallPouch upgrade level from saved data.
            var upgradeLevel = DataManager.Instance.GetCurrentUpgradeLevel(PassiveID.SmallPouch);
            var passiveData = passiveDataManifest.GetData(PassiveID.SmallPouch);

            if (passiveData == null)
            {
                return;
            }

            // No upgrades add no SmallPouch landmarks.
            if (upgradeLevel == 0)
            {
                return;
            }

            // Each SmallPouch upgrade level adds a landmark at the level given by the passive
            // data.
            for (int i = 1; i <= upgradeLevel; i++)
            {
                levelLandmark.Add(new LevelLandMark()
                {
                    level = Mathf.RoundToInt(passiveData.GetValuePassive(i, true)),
                    inventoryPoint = _gameConfig.numberInventorySpace
                });
            }
        }

        private void AddBonusInventoryPoint()
        {
            // Checked after each level gained.
            if (levelLandmark != null && levelLandmark.Count > 0)
            {
                // The loop runs backwards so entries can be removed while iterating. Every
                // landmark matching the level pays out once.
                for (int i = levelLandmark.Count - 1; i >= 0; i--)
                {
                    if (levelLandmark[i].level == characterLevel)
                    {
                        _bonusInventoryPoint += levelLandmark[i].inventoryPoint;
                        levelLandmark.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the wrapped mode and notifies listeners.
        /// </summary>
        private void OnAimingModeChange(int value)
        {
            // The value wraps around the number of modes, so 3 with two modes becomes 1.
            int mode = value % Enum.GetValues(typeof(CharacterControlMode)).Length;
            _controlMode = (CharacterControlMode)mode;
            eventControlModeUpdated?.Invoke();
            
            PlayerPrefs.SetInt("AimingMode", mode);
            PlayerPrefs.Save();
        }
        
        private void OnCameraShakeChange(int value)
        {

        }

        /// <summary>
        /// Reports healing to the collector, skipping zero amounts and lifesteal.
        /// </summary>
        private void ReportCharacterHealedToCollector(HealthRestorationSource restorationSource, int amount)
        {
            if (amount <= 0)
            {
                return;
            }
            
            if(restorationSource == HealthRestorationSource.FromLifeSteal)
            {
                return;
            }

            collectorManager.ProcessEvent(new CollectorEvent
            {
                eventType = CollectorEventType.REGAINED_HEALTH_POINTS,
                value =  amount
            });
        }

        private void ReportCharacterDamagedToCollector(int amount)
        {
            if(amount <= 0)
            {
                return;
            }

            // Damage is totalled per floor for the no-damage check, which uses a tolerance of
            // Mathf.Epsilon.
            _damageTakenInFloor += amount;

            collectorManager.ProcessEvent(new CollectorEvent
            {
                eventType = CollectorEventType.TOOK_DAMAGE,
                value = amount
            });
        }

        /// <summary>
        /// Reports the gold event's value, which is the balance.
        /// </summary>
        private void ReportCharacterGoldToCollector(int amount)
        {
            if(amount <= 0)
            {
                return;
            }
            
            collectorManager.ProcessEvent(new CollectorEvent
            {
                eventType = CollectorEventType.EARNED_GOLD,
                value = amount
            });
        }

        /// <summary>
        /// Each lifesteal event counts as one.
        /// </summary>
        private void ReportCharacterLifestealToCollector(int instanceId)
        {
            collectorManager.ProcessEvent(new CollectorEvent
            {
                eventType = CollectorEventType.LIFESTEAL,
                value = 1
            });
        }

        /// <summary>
        /// Item routines that update every combat frame, keyed by item.
        /// </summary>
        Dictionary<InstancedItem, ItemBehaviorRoutine> _listRoutineUpdate = new Dictionary<InstancedItem, ItemBehaviorRoutine>();
        /// <summary>
        /// Item routines that update during victory.
        /// </summary>
        Dictionary<InstancedItem, ItemBehaviorRoutine> _listRoutineUpdateVictory = new Dictionary<InstancedItem, ItemBehaviorRoutine>();

        /// <summary>
        /// Dash explosion routine with its copy count.
        /// </summary>
        Dictionary<ItemBehaviorRoutine, int> _listRoutineDash = new Dictionary<ItemBehaviorRoutine, int>();

        /// <summary>
        /// Rebuilds routine caches and calls OnLevelStart on items and their resolvers.
        /// </summary>
        private void HandleInstancedItemRoutineOnLevelStart()
        {
            Debug.Log("HandleInstancedItemRoutineOnLevelStart " + _levelSpawner.CurrentLevel);
            
            // All caches are cleared before rebuilding.
            _listRoutineUpdate.Clear();
            _listRoutineUpdateVictory.Clear();
            _listRoutineDash.Clear();
            _itemsBehaviorReceiveDamageBelow1HPCache.Clear();

            // The first dash routine found represents every copy.
            DashExplosionRoutine representativeRoutineDash = null;
            foreach (var instancedItem in inventoryGrid.AllInstancedItems())
            {
                if (instancedItem.ItemData.behaviourRoutines != null &&
                    instancedItem.ItemData.behaviourRoutines.Count > 0)
                {
                    foreach (var behaviour in instancedItem.ItemData.behaviourRoutines)
                    {
                        behaviour.OnLevelStart(instancedItem);
                        
                        // Each dictionary is keyed by item. A second continuously updating
                        // behaviour on the same item would make Add throw.
                        if (behaviour.IsContinuousUpdating)
                        {
                            _listRoutineUpdate.Add(instancedItem, behaviour);
                        }
                        
                        if (behaviour.IsContinuousUpdatingInVictory)
                        {
                            _listRoutineUpdateVictory.Add(instancedItem, behaviour);
                        }

                        if (behaviour is DashExplosionRoutine)
                        {
                            // The first dash explosion routine represents them all, and later ones
                            // only raise its count.
                            if (representativeRoutineDash == null)
                            {
                                representativeRoutineDash = behaviour as DashExplosionRoutine;
                                _listRoutineDash.Add(behaviour, 1);
                            }
                            else
                            {
                                _listRoutineDash[representativeRoutineDash]++;
                            }
                        }
                        
                        if (behaviour is CharacterReceiveDamageBelow1HP)
                        {
                            _itemsBehaviorReceiveDamageBelow1HPCache.Add(behaviour);
                        }
                    }
                }

                // Resolvers also get OnLevelStart.
                if (instancedItem.DynamicPowerUps != null && instancedItem.DynamicPowerUps.Count > 0)
                {
                    foreach (var dync in instancedItem.DynamicPowerUps)
                    {
                        dync.dynamicPowerUpResolver.OnLevelStart(instancedItem);
                    }
                }
            }
        }

        /// <summary>
        /// Only raises the health event.
        /// </summary>
        private void SetShieldValue()
        {
            eventCharacterHealthUpdated?.Invoke();
        }

        /// <summary>
        /// Movement counts only once the stage is ready.
        /// </summary>
        private void OnCharacterMovement()
        {
            if (_stageController.IsReady)
            {
                _movedOnFloor = true;
            }
        }

        /// <summary>
        /// Forwards to the hero.
        /// </summary>
        public void FadeCharacter(Action completeCallback)
        {
            _hero.FadeCharacter(completeCallback);
        }

        public void ShowCharacter(Action completeCallback)
        {
            _hero.ShowCharacter(completeCallback);
        }

        public float GetShieldValue()
        {
            float bonus = 0f;
            // A shield bonus that is not positive converts as zero.
            if (shieldBouns > 0)
            {
                bonus = shieldBouns;
            }
           
            return statScalingConfig.FindMatchingShieldValueConvert(bonus);
        }
        
        public void EmitCharacterHealthUpdate()
        {
            eventCharacterHealthUpdated?.Invoke();
        }

        /// <summary>
        /// Public hook for raising runtime bonus updates.
        /// </summary>
        public void EmitCharacterBonusRuntimeUpdate()
        {
            // Refreshes the armor and dodge conversion entries in _resolveDynamicRuntime (the
            // return values are discarded), then tells listeners the runtime bonuses changed.
            foreach (var iPowerID in resolverItemDynamicPowerUpIDs)
            {
                ResolveItemDynamicPowerUp(iPowerID);
            }

            eventCharacterBonusRuntimeUpdate?.Invoke();
        }
        
        /// <summary>
        /// Grants timed immunity without sound and breaks titanite from a pooled object.
        /// </summary>
        private void TestTitaniteBreak(GameObject titaniteBreakPrefab, float timeInvincibleHero)
        {
            if (_hero == null)
            {
                Debug.LogError("Hero is Null");
                return;
            }

            if (_hero.IsInvulnerability)
            {
                return;
            }

            // Immunity flashes the hero.
            SetInvulnerability(timeInvincibleHero, true, false);
            GameObject titaniteBreakObject = PoolManager.GetPool(titaniteBreakPrefab).RetrieveObject(Vector3.zero, Quaternion.identity);
            TitaniteBreak titaniteBreak = titaniteBreakObject.GetComponent<TitaniteBreak>();
            if (titaniteBreak)
            {
                titaniteBreak.Break(timeInvincibleHero);
            }

        }

        /// <summary>
        /// Marks a level whose first arrival grants extra inventory points.
        /// </summary>
        public struct LevelLandMark
        {
            /// <summary>
            /// Level at which the landmark pays out.
            /// </summary>
            public int level;
            /// <summary>
            /// Inventory points added when the level is reached.
            /// </summary>
            public int inventoryPoint;
        }
    }
}
