/*
 * Runs one game session from menu to final victory. In Awake it resolves shared services from the
 * dependency container, builds the ECS world and, in gameplay start mode, spawns the hero from an
 * Addressables prefab. After that, the master state machine switches between main menu, start area
 * and gameplay. During a run, entry into per-game states triggers the floor-victory sequence, the
 * backend run record and loading of the next floor. It also serves hero position and rotation to
 * other systems, owns pause and time scale, and stores display and damage-number settings in
 * PlayerPrefs. OnRunStart, OnRunEnd and OnCharacterLoaded let other components reset in step with
 * run start, restart and exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;
using UnityEngine;
using UnityEngine.AddressableAssets;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;
using Cinemachine;
using Unity.Collections;
using UnityEngine.ResourceManagement.AsyncOperations;
using NORDEVEX.Collector;
using NORDEVEX.DungeonGenerator;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using Dreamteck.Splines;
using UnityAtoms.BaseAtoms;
using VContainer;
using VContainer.Unity;
using Debug = UnityEngine.Debug;

namespace NORDEVEX
{
    /// <summary>
    /// An execution order of -101 puts this component's Awake and Update ahead of scripts at the
    /// default order 0. Instance, the services and the ECS world therefore exist before those
    /// scripts' Awake runs.
    /// </summary>
    [DefaultExecutionOrder(-101)]
    public class TAGameManager : MonoBehaviour, IHeroPositionProvider, IPauseGame
        , IGameStateProvider
        , MMEventListener<MMGameEvent>
    {
        /// <summary>
        /// Assigned in Awake only while empty. A second instance leaves the first in place but
        /// still runs the rest of its own Awake.
        /// </summary>
        public static TAGameManager Instance;

        /// <summary>
        /// Fallback for CurrentDifficultyModifier when DataManager has no selected difficulty
        /// modifier.
        /// </summary>
        [SerializeField] private DifficultyModifierData selectedDifficulty;

        [SerializeField] private CharacterData defaultHeroData;
        [SerializeField] private CharacterManager characterManager;
        [SerializeField] private LevelManager levelManager;
        [SerializeField] private StartAreaManager startAreaManager;
        [SerializeField] private MainMenuManager mainMenuManager;
        [SerializeField] private UIInventoryManagementScreen uiInventoryManagement;
        [SerializeField] private GameStateMachine gameStateMachine;
        [SerializeField] private UILevelVictory uiLevelVictory;
        [SerializeField] private CinemachineVirtualCamera _trackingCamera;
        [SerializeField] private UISettings uiSettings;
        /// <summary>
        /// In Awake, each MonoBehaviour on these transforms that implements IInitialization gets
        /// Initialization called once.
        /// </summary>
        [SerializeField] private List<Transform> autoInitializationList;
        [SerializeField] private GameConfig _gameConfig;
        public GameConfig GameConfig => _gameConfig;
        /// <summary>
        /// Start sets this to true as its last step, whichever start mode it takes.
        /// </summary>
        [SerializeField] private BoolVariable sceneReadyVariable;

        // Common reference handling
        private MasterGameStateMachine _masterStateMachine;
        /// <summary>
        /// These three services are resolved from CoreLifetimeScope.SharedContainer near the top of
        /// Awake. popUpManager is resolved at the very end of Awake.
        /// </summary>
        private ITransitionManager _transitionManager;
        private IStatisticTracker _statisticTracker;
        private IUnlockStatusProvider _unlockStatusProvider;
        private IPopUpManager popUpManager;

        /// <summary>
        /// Set from outside through IsTransitioning. While it is true, Update ignores the Back
        /// button.
        /// </summary>
        private bool isTransitioning;
        /// <summary>
        /// Tracks whether Time.timeScale is held at 0. PauseGame sets it, UnpauseGameInner clears
        /// it, and the TimescaleMultiplier setter reads it.
        /// </summary>
        private bool isPaused;
        /// <summary>
        /// Set to true at the end of StartRun and to false in TerminateRun. RestartRun leaves it
        /// unchanged.
        /// </summary>
        private bool _isGameStarted;

        /// <summary>
        /// Movement is allowed in Normal, LevelVictoryWait and Victory, so the hero can still move
        /// while pickups are attracted after a floor or the final win. Every other state blocks it.
        /// </summary>
        public bool IsGameStateAllowsMovement => gameStateMachine.IsState(GameState.Normal)
                                                 || gameStateMachine.IsState(GameState.LevelVictoryWait)
                                                 || gameStateMachine.IsState(GameState.Victory);

        public bool IsGameStarted => _isGameStarted;
        public bool IsPausedGame => isPaused;
        /// <summary>
        /// Applied whenever the game is not paused. A value of 2 gives Time.timeScale 2, and 1
        /// gives normal speed.
        /// </summary>
        [SerializeField] private float timescaleMultiplier = 1f;

        // Graphic settings
        private GraphicQuality _currentGraphicQuality = GraphicQuality.Normal;
        public event Action eventGraphicQualityChanged;
        public event Action<bool> eventOnMainMenuHoverAnimation;
        public GraphicQuality CurrentGraphicQuality => _currentGraphicQuality;
        private VfxQuality _currentVfxQuality = VfxQuality.High;
        public VfxQuality CurrentVfxQuality => _currentVfxQuality;

        /// <summary>
        /// Returns None until Awake has resolved the master state machine.
        /// </summary>
        public MasterGameState CurrentMasterGameState =>
            _masterStateMachine?.CurrentState ?? MasterGameState.None;

        // Other references
        private Hero _hero;
        /// <summary>
        /// Captured right after the prefab spawns, before any modification data is applied.
        /// DefaultHeroScale is therefore the prefab's own scale.
        /// </summary>
        private Vector3 _defaultHeroScale;

        /// <summary>
        /// The hero transform that the tracking camera follows. ResetData clears it together with
        /// _hero.
        /// </summary>
        private Transform targetTransform;

        public bool IsTransitioning
        {
            get => isTransitioning;
            set => isTransitioning = value;
        }

        /// <summary>
        /// elapsedTime counts scaled time on every gameplay frame. runTime counts only in Normal or
        /// EndOfLevel, and OnRunStart resets it to 0.
        /// </summary>
        private float elapsedTime;
        private float runTime;

        /// <summary>
        /// Set by the "FinalBossDie" MMGameEvent in OnMMEvent and cleared in the OnRunStart
        /// handler.
        /// </summary>
        private bool _isFinalBossDie;
        private bool _isFinalVictory;
        public bool IsFinalVictory => _isFinalVictory;

        /// <summary>
        /// While set during gameplay, GoToMainMenu returns at once. ProceedToVictory holds it until
        /// the final victory state is entered, and ResetData and OnRunStart clear it.
        /// </summary>
        private bool _lockMenu;

        public Vector3 DefaultHeroScale => _defaultHeroScale;
        public Transform HeroTransform => targetTransform;

        // Visual
        private MMF_Player _cameraZoomFeedbackComp;

        [Header("Variables")] [SerializeField] private FloatVariable _damageNumberScale;

        [SerializeField] private LevelDataManifest levelDataManifest;
        public LevelDataManifest LevelDataManifest => levelDataManifest;

        [SerializeField] private EnemyManifest enemyManifest;
        public EnemyManifest EnemyManifest => enemyManifest;
        public Hero Hero => _hero;

        /// <summary>
        /// Uses DataManager's selected character and falls back to defaultHeroData when none is
        /// selected, for example after ResetGameState.
        /// </summary>
        public CharacterData CurrentCharacterData
        {
            get
            {
                if (!DataManager.Instance.SelectedCharacter)
                {
                    return defaultHeroData;
                }

                return DataManager.Instance.SelectedCharacter;
            }
        }

        /// <summary>
        /// A modifier chosen in DataManager wins. Otherwise the serialized selectedDifficulty is
        /// used, including when DataManager.Instance is null.
        /// </summary>
        public DifficultyModifierData CurrentDifficultyModifier
        {
            get
            {
                if (DataManager.Instance != null && DataManager.Instance.SelectedDifficultyModifier != null)
                {
                    return DataManager.Instance.SelectedDifficultyModifier;
                }

                return selectedDifficulty;
            }
        }

        public bool IsCharacterLoaded => _hero != null;
        /// <summary>
        /// True only on a frame where the Back button unpaused the game. It goes back to false on
        /// the next frame without a Back press.
        /// </summary>
        bool usingKey = false;

        public event Action OnRunStart;
        public event Action OnRunEnd;
        public event Action OnCharacterLoaded;
        public event Action OnFinalVictory;
        public event Action OnGoToMainMenuFromNonGame;
        public bool UsingKeyBack => usingKey;

        [SerializeField] private GameObject i2Loader;

        public event Action OnPauseGame;
        public event Action OnUnpauseGame;

        /// <summary>
        /// Order matters here. Services and the world exist before the state-change subscriptions,
        /// and the character is created before InitWorld.
        /// </summary>
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            
            // Instantiates the serialized loader prefab on each Awake, whether or not this object
            // became Instance.
            Instantiate(i2Loader);

            // CurrentDifficultyModifier must not be null here, or GetInstanceID throws.
            Debug.Log("SelectedDifficulty " + CurrentDifficultyModifier + " instanceID " + CurrentDifficultyModifier.GetInstanceID());

            _masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            _transitionManager = CoreLifetimeScope.SharedContainer.Resolve<ITransitionManager>();
            _statisticTracker = CoreLifetimeScope.SharedContainer.Resolve<IStatisticTracker>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();

            Debug.Log("MasterStateMachine " + _masterStateMachine + " currentState: " +
                      _masterStateMachine.CurrentState);

            // When the stage controller reports ready, the selected character's run-ready
            // behaviours run. They act only on the first floor.
            CoreLifetimeScope.SharedContainer.Resolve<IStageController>().OnReady += ExecuteCharacterRunReadyBehaviours;

            // In gameplay start mode the hero is spawned during Awake, so later components already
            // find Hero and HeroTransform set.
            if (_gameConfig.StartModeIsGameplay)
            {
                InitializeCharacter();
            }

            InitWorld();

            gameStateMachine.onStateEnter += HandleGameStateDidChange;
            _masterStateMachine.OnStateChange += HandleMasterGameStateDidChange;
            mainMenuManager.OnStartGame += HandleMenuActionStartGame;

            // GetComponents returns every MonoBehaviour on each listed transform, so one object
            // can hold several initializable components.
            autoInitializationList.ForEach(x =>
            {
                foreach (var monoBehaviour in x.GetComponents<MonoBehaviour>())
                {
                    if (monoBehaviour is IInitialization initialization)
                    {
                        initialization.Initialization();
                    }
                }
            });


            // Runs on each StartRun and RestartRun. It clears per-run flags and the run timer,
            // counts the run in saved data and makes a backup save.
            OnRunStart += () =>
            {
                _runRecorded = false;
                runTime = 0;
                _isFinalBossDie = false;
                _isFinalVictory = false;
                _lockMenu = false;
                DataManager.Instance.SaveKeyTotalNumberRun(1);
                DataManager.Instance.CreateBackupSave();
            };

            // Leaving a run and leaving the start area for the menu both release the hero
            // references and unlock the menu.
            OnRunEnd += ResetData;
            OnGoToMainMenuFromNonGame += ResetData;

            // From here on, each change to the damage-number scale is written to PlayerPrefs by
            // OnDamageNumberScaleChange.
            _damageNumberScale.Changed.Register(OnDamageNumberScaleChange);

            // Restores the stored scale, or uses 1 when the key has never been saved.
            if (PlayerPrefs.HasKey("DamageNumberScale"))
            {
                float perVal = PlayerPrefs.GetFloat("DamageNumberScale");
                _damageNumberScale.Value = perVal;
            }
            else
            {
                _damageNumberScale.Value = 1;
            }



            popUpManager = CoreLifetimeScope.SharedContainer.Resolve<IPopUpManager>();
        }

        /// <summary>
        /// Drops the hero references without destroying the object and saves collector progress if
        /// it changed. The caller decides whether the hero object itself is destroyed.
        /// </summary>
        private void ResetData()
        {
            CollectorManager.Instance.SaveIfDirty();
            targetTransform = null;
            _hero = null;
            _lockMenu = false;
        }


        /// <summary>
        /// Listens for MMGameEvent only while enabled, so a FinalBossDie event raised while this
        /// component is disabled is not seen.
        /// </summary>
        private void OnEnable()
        {
            this.MMEventStartListening<MMGameEvent>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<MMGameEvent>();
        }

        /// <summary>
        /// With reloadAtPreviousPosition, the new hero takes the old hero's position and rotation
        /// when one exists; otherwise it spawns at the default pose.
        /// </summary>
        public void ReloadCharacter(bool emitCharacterLoadEvent, bool destroyCurrentHero = true,
            bool reloadAtPreviousPosition = false)
        {
            // Null values make InitializeCharacter use its default pose: world origin, turned 180
            // degrees around Y.
            Vector3? spawnPosition = null;
            Quaternion? spawnRotation = null;

            if (_hero)
            {
                if (reloadAtPreviousPosition)
                {
                    spawnPosition = _hero.transform.position;
                    spawnRotation = _hero.transform.rotation;
                }

                // With destroyCurrentHero false the old hero object stays in the scene, but its
                // reference is dropped either way.
                if (destroyCurrentHero)
                {
                    Destroy(_hero.gameObject);
                }

                _hero = null;
            }


            InitializeCharacter(spawnPosition, spawnRotation);

            if (emitCharacterLoadEvent)
            {
                OnCharacterLoaded?.Invoke();
            }
        }

        /// <summary>
        /// The early return makes run-end behaviours and OnRunEnd fire at most once per loaded
        /// hero. A second call finds no hero and does nothing.
        /// </summary>
        void TerminateRun(bool invokeRunEnd = true)
        {
            if (!IsCharacterLoaded)
            {
                return;
            }

            if (_hero)
            {
                Destroy(_hero.gameObject);
                _hero = null;
            }

            _isGameStarted = false;

            // Run-end behaviours come from DataManager.Instance.SelectedCharacter, so that
            // selection must still be set at this point.
            ExecuteCharacterRunEndBehaviours();

            if (invokeRunEnd)
            {
                OnRunEnd?.Invoke();
            }
        }

        /// <summary>
        /// Spawns the hero synchronously: WaitForCompletion blocks the main thread until the
        /// Addressables instance exists.
        /// </summary>
        void InitializeCharacter(Vector3? spawnPosition = null, Quaternion? spawnRotation = null)
        {
            var currentCharacterData = CurrentCharacterData;
            var assetReference = currentCharacterData.characterPrefab;
            var heroGO = assetReference.InstantiateAsync(spawnPosition ?? Vector3.zero,
                spawnRotation ?? Quaternion.Euler(0f, 180f, 0f), null).WaitForCompletion();

            // Destroying the hero object anywhere, for example in TerminateRun or ReloadCharacter,
            // releases its Addressables instance through this notifier.
            var notifyOnDestroy = heroGO.AddComponent<NotifyOnDestroy>();
            notifyOnDestroy.AssetReference = assetReference;
            notifyOnDestroy.OnDestroyed += (reference, notifier) => Addressables.ReleaseInstance(notifier.gameObject);
            
            _hero = heroGO.GetComponent<Hero>();

            targetTransform = _hero.transform;
            _defaultHeroScale = targetTransform.localScale;

            _hero.ShowLight();

            // UpdateTargetTransform sets zero damping, and the next call overrides it. The new
            // hero therefore ends up followed with damping 1 on all three axes.
            UpdateTargetTransform(targetTransform);
            SetVirtualCameraDamping(1, 1, 1);

            // Injection runs before PostSelectInitialization, so the hero's components have their
            // container dependencies when they set up from the character data.
            CoreLifetimeScope.SharedContainer.InjectGameObject(heroGO);

            _hero.PostSelectInitialization(currentCharacterData);

            // Modification data is applied only when it is enabled and its asset key is valid. It
            // changes the hero transform after _defaultHeroScale was recorded.
            if (currentCharacterData.useModificationData && currentCharacterData.modificationData.RuntimeKeyIsValid())
            {
                DataManager.Instance.AssetService.LoadModificationData(currentCharacterData)
                    .ApplyModification(targetTransform);
            }

            _hero.PostEnterGameInitialization();
        }

        /// <summary>
        /// Zero damping makes the camera snap to the new target instead of easing toward it.
        /// </summary>
        void UpdateTargetTransform(Transform aTargetTransform)
        {
            SetCameraFollow(aTargetTransform, 0);
        }

        /// <summary>
        /// One damping value is used for the X, Y and Z axes. Follow is only assigned when a
        /// tracking camera is set.
        /// </summary>
        public void SetCameraFollow(Transform target, float damping)
        {
            if (_trackingCamera != null)
            {
                _trackingCamera.Follow = target;
            }

            SetVirtualCameraDamping(damping, damping, damping);
        }

        /// <summary>
        /// Entering gameplay or the start area forces the game state machine into Normal, whatever
        /// state it was in before.
        /// </summary>
        void HandleMasterGameStateDidChange(MasterGameState masterGameState)
        {
            // Need to make unpause happen all the time
            if (masterGameState == MasterGameState.MainGame || masterGameState == MasterGameState.StartArea)
            {
                gameStateMachine.ForceChangeState(gameStateMachine.stateNormal);
            }
        }

        /// <summary>
        /// Dispatches on state entry. LevelVictoryWait starts the floor-clear sequence, and
        /// GameOver and Victory record the run with the matching outcome.
        /// </summary>
        void HandleGameStateDidChange(StateID stateID)
        {
            switch (stateID)
            {
                case GameState.LevelVictoryWait:
                    StartCoroutine(LevelVictoryRoutine());
                    break;
                case GameState.GameOver:
                    RecordRunData(false);
                    break;
                case GameState.Victory:
                    RecordRunData(true);
                    break;
            }
        }

        /// <summary>
        /// Ensures one backend record per run. OnRunStart clears it, so GameOver and Victory cannot
        /// both submit the same run.
        /// </summary>
        private bool _runRecorded = false;

        void RecordRunData(bool victory)
        {
            // CurrentLevel is zero-based, so it is shifted to a one-based floor number. For
            // example, CurrentLevel 2 gives floor 3 and is skipped, while CurrentLevel 3 gives
            // floor 4 and is recorded.
            var runLevel = levelManager.CurrentLevel + 1;

            if (_runRecorded || runLevel <= 3 || !_gameConfig.isUsingBackendService)
            {
                return;
            }

            var data = CurrentCharacterData;

            bool defeatBoss = false;

            var dpsTracker = characterManager.DPSTracker;
            // The difficulty enum is stored shifted by one, so an ID with value 0 is sent as 1.
            int difficulty = (int)CurrentDifficultyModifier.difficultyID + 1;
            // When the character has no starter selection data, the unique item and starting
            // weapon are sent as empty strings.
            var runn = DataManager.Instance.TryGetStarterSelectionData(data.characterID, out var starterData);
            var uniqueItem = runn ? starterData.itemID.ToString() : "";
            var startingWeapon = runn ? starterData.weaponID.ToString() : "";

            var playerName = "";
            // Steam builds try the Steam user name first. Other builds, or an empty Steam name,
            // use the machine's device name.
            if (_gameConfig.isSteamBuild)
            {
                playerName = SteamManager.GetUser();
            }

            if(string.IsNullOrEmpty(playerName))
            {
                playerName = SystemInfo.deviceName;
            }

            BackendService.SaveRun(new RunData
            {
                Player = playerName,
                Character = data.characterName,
                Difficulty = difficulty,
                DefeatBoss = defeatBoss,
                Win = victory,
                Floor = runLevel,
                FinalDPS = (int)dpsTracker.DamagePerSec,
                TotalDamage = (int)dpsTracker.TotalDamageInARun,
                GoldEarned = dpsTracker.GoldEarned,
                EnemyKilled = dpsTracker.KillCount,
                InventorySize = uiInventoryManagement.AllCellUnLockInventory(),
                UniqueItem = uniqueItem,
                StartingWeapon = startingWeapon
            });

            _runRecorded = true;
        }

        /// <summary>
        /// Plays the checkpoint sound, shows the victory banner and pulls in remaining pickups. It
        /// can wait for E, then moves through a transition to the inventory screen.
        /// </summary>
        IEnumerator LevelVictoryRoutine()
        {
            SoundManager.Instance.PlayUISound(GameSoundID.UICheckpoint);

            uiLevelVictory.Show();

            // Waits 1.5 seconds after the first attraction, then polls for at most 4 more seconds.
            // That is about 5.5 seconds of scaled time at most.
            yield return AttractPickUpRoutine(4, 1.5f, null);

            yield return new WaitForSeconds(0.15f);
            
            // In manual mode the routine checks every frame and only continues after E is pressed.
            if (_gameConfig.manualSwitchNextStage)
            {
                var canSwitch = false;
                while (!canSwitch)
                {
                    if (Input.GetKeyDown(KeyCode.E))
                    {
                        canSwitch = true;
                    }
                
                    yield return null;
                }
            }

            // The callbacks are nested. The inventory state change starts only once the
            // transition-in completes, and the inventory UI appears only after that state change
            // finishes.
            _transitionManager.TransitionIn(TransitionEffect.WipeHorizontalToOnePoint, 0, () =>
            {
                GameStateMachine.Instance.ChangeState(GameStateMachine.Instance.inventoryManagementState,
                    () =>
                    {
                        uiInventoryManagement.Show();
                        uiLevelVictory.Hide();
                        _transitionManager.TransitionOut(1);
                    });
            });
        }

        /// <summary>
        /// Triggers attraction at once, waits firstDelay, then retries each frame until no
        /// attractor entities remain or timeOut seconds pass. func runs in both cases. Both waits
        /// use scaled time, so they stall while Time.timeScale is 0.
        /// </summary>
        public IEnumerator AttractPickUpRoutine(float timeOut, float firstDelay, CallbackFun func)
        {
            AttractsAllPickups();

            yield return new WaitForSeconds(firstDelay);

            var timer = 0f;

            while (!AttractsAllPickups())
            {
                if (timer >= timeOut)
                {
                    break;
                }

                timer += Time.deltaTime;
                yield return null;
            }

            func?.Invoke();
        }

        /// <summary>
        /// Each call asks AttractorSystem to attract everything. It returns true once no entity
        /// with AttractorComponent is left, meaning every pickup has been collected.
        /// </summary>
        private bool AttractsAllPickups()
        {
            World.DefaultGameObjectInjectionWorld.GetExistingSystem<AttractorSystem>().AttractAll();
            return World.DefaultGameObjectInjectionWorld.EntityManager
                       .CreateEntityQuery(typeof(AttractorComponent)).CalculateEntityCount() == 0;
        }

        #region IEntityContainer

        /// <summary>
        /// These members read through to the WorldContainer that InitWorld creates, so they must
        /// not be read before Awake.
        /// </summary>
        public bool IsECSWorldInitialized => _worldContainer.IsECSWorldInitialized;
        public Dictionary<EnemyID, EnemyData> enemiesDataDict => _worldContainer.enemiesDataDict;
        public Dictionary<EnemyID, Entity> enemiesEntityDict => _worldContainer.enemiesEntityDict;

        #endregion

        #region ISystemController

        private WorldContainer _worldContainer;
        public WorldContainer WorldContainer => _worldContainer;
        public bool EnableSystem => WorldContainer.EnableSystem;

        #endregion

    

        #region IMultiOptions

        public event Action<bool> OnUISetting;

        #endregion


        /// <summary>
        /// Raised again each time the WorldContainer reports that its ECS world was created.
        /// </summary>
        public Action eventEcsWorldCreated;
        /// <summary>
        /// The handlers are attached before WorldContainer.InitWorld runs, so a creation or cleanup
        /// event raised during initialization still reaches listeners and CleanTemporarilyAssets.
        /// </summary>
        void InitWorld()
        {
            _worldContainer = new WorldContainer(_gameConfig, enemyManifest, DataManager.Instance.AssetService);
            _worldContainer.eventEcsWorldCreated += () => eventEcsWorldCreated?.Invoke();
            _worldContainer.OnEntityCleaned += CleanTemporarilyAssets;
            _worldContainer.InitWorld();
        }
        
        /// <summary>
        /// Disposes the ECS world container and stops saving damage-number scale changes.
        /// </summary>
        void OnDestroy()
        {
            this.WorldContainer.Dispose();
            _damageNumberScale.Changed.Unregister(OnDamageNumberScaleChange);
        }

        /// <summary>
        /// Picks one of three start modes: main menu, start area or a direct run. Each path sets
        /// sceneReadyVariable last.
        /// </summary>
        void Start()
        {
            // Config for release build
            if (_gameConfig.isReleaseBuild)
            {
                ConfigureForReleaseBuild();
            }

            // Starts in main menu if needed
            if (_gameConfig.StartModeIsMainMenu)
            {
                // Switches to the main menu, clears the selected character and loads the menu
                // before the scene is marked ready.
                _masterStateMachine.ChangeState(MasterGameState.MainMenu);
                ResetGameState();
                mainMenuManager.LoadMenu();
                sceneReadyVariable.Value = true;
                return;
            }

            // start in start area if needed
            if (_gameConfig.StartModeIsStartArea)
            {
                // The start area path also clears the selected character, so CurrentCharacterData
                // falls back to the default hero until the player picks one.
                _masterStateMachine.ChangeState(MasterGameState.StartArea);
                ResetGameState();
                startAreaManager.LoadArea();
                sceneReadyVariable.Value = true;
                return;
            }

            // Not middle of intro or main menu, so start the game and skip the intro scene.
            StartRun();
            sceneReadyVariable.Value = true;
        }

        /// <summary>
        /// Applies the stored frame cap and vsync for release builds and moves the window to the
        /// first display.
        /// </summary>
        void ConfigureForReleaseBuild()
        {
            Debug.Log("Config for Release Build!");

            // The cap is stored as JSON. When the cap is disabled or cannot be parsed, the target
            // is 60 fps.
            if (PlayerPrefs.HasKey("FrameRateCap"))
            {
                try
                {
                    var data = JsonUtility.FromJson<DataFPS>(PlayerPrefs.GetString("FrameRateCap"));
                    Application.targetFrameRate = data.enable ? data.value : 60;
                }
                catch
                {
                    Application.targetFrameRate = 60;
                }
            }
            else
            {
                Application.targetFrameRate = 60;
            }
            
            // The stored vsync count is applied as it is. Without a stored value, vsync is on with
            // a count of 1.
            if (PlayerPrefs.HasKey("vsync"))
            {
                QualitySettings.vSyncCount = PlayerPrefs.GetInt("vsync");
            }
            else
            {
                QualitySettings.vSyncCount = 1;
            }
            
            StartCoroutine(MoveToPrimaryDisplay());
        }
        
        /// <summary>
        /// Acts only when more than one display is reported. It moves the main window to the first
        /// entry in the layout, offset by half that display's size. For example, a 1920x1080
        /// display gives an offset of 960,540.
        /// </summary>
        IEnumerator MoveToPrimaryDisplay()
        {
            List<DisplayInfo> displays = new List<DisplayInfo>();
            Screen.GetDisplayLayout(displays);
            
            if (displays?.Count > 1)
            {
                DisplayInfo display = displays[0];
                yield return Screen.MoveMainWindowTo(display, new Vector2Int(displays[0].width / 2, displays[0].height / 2));
            }
        }

        /// <summary>
        /// Handles the main menu's start action. Changing the master state to StartArea also forces
        /// the game state to Normal through HandleMasterGameStateDidChange.
        /// </summary>
        private void HandleMenuActionStartGame()
        {
            _masterStateMachine.ChangeState(MasterGameState.StartArea);
            ResetGameState();
            startAreaManager.LoadArea();
        }


        /// <summary>
        /// Clears the chosen character, so CurrentCharacterData returns defaultHeroData and
        /// IsCharacterSelected is false.
        /// </summary>
        private void ResetGameState()
        {
            DataManager.Instance.SelectedCharacter = null;
        }

        /// <summary>
        /// Runs only when the stage becomes ready on the first floor (CurrentLevel 0). It calls
        /// each behaviour of the selected character, which must not be null.
        /// </summary>
        void ExecuteCharacterRunReadyBehaviours()
        {
            if (levelManager.CurrentLevel != 0) return;

            foreach (var behavior in DataManager.Instance.SelectedCharacter.behaviors)
            {
                behavior.OnRunReady(this, _unlockStatusProvider, characterManager, characterManager);
            }
        }

        /// <summary>
        /// Each behaviour of the selected character gets OnRunEnd. TerminateRun and RestartRun call
        /// this.
        /// </summary>
        void ExecuteCharacterRunEndBehaviours()
        {
            foreach (var behavior in DataManager.Instance.SelectedCharacter.behaviors)
            {
                behavior.OnRunEnd(this);
            }
        }

        /// <summary>
        /// Waits 0.2 seconds of scaled time, forces a garbage collection and yields a frame. It
        /// then unloads unused assets, polling until done, and logs the time in unscaled seconds.
        /// </summary>
        IEnumerator ReleaseAssetsRoutine()
        {
            yield return new WaitForSeconds(0.2f);

            GC.Collect();

            yield return null;

            Debug.Log("Start releasing unused assets");

            var progress = Resources.UnloadUnusedAssets();

            var startedTime = Time.unscaledTime;

            while (!progress.isDone) yield return null;

            Debug.LogFormat("Releasing unused assets successfully! Time taken: {0:0.##}s",
                Time.unscaledTime - startedTime);
        }
        

        /// <summary>
        /// Runs when WorldContainer reports cleaned entities. Temporary assets are flushed first,
        /// so the unload that follows can free them.
        /// </summary>
        void CleanTemporarilyAssets()
        {
            DataManager.Instance.AssetService.FlushTemporary();
            
            StartCoroutine(ReleaseAssetsRoutine());
        }
        #region ISystemController

        /// <summary>
        /// The master state changes first, which forces Normal through
        /// HandleMasterGameStateDidChange. Systems are enabled before OnRunStart resets run data,
        /// and the first floor loads with zero camera damping before it starts.
        /// </summary>
        public void StartRun()
        {
            _masterStateMachine.ChangeState(MasterGameState.MainGame);
            WorldContainer.EnableSystems();
            OnRunStart?.Invoke();

            Debug.Log("World Container Enabled, Start Level.");

            levelManager.LoadLevel(0);

            SetVirtualCameraDamping(0, 0, 0);

            levelManager.StartLevel();

            MMGameEvent.Trigger("StartRun");

            _isGameStarted = true;
        }

        /// <summary>
        /// Run-end behaviours and OnRunEnd are raised directly instead of through TerminateRun,
        /// which would destroy the hero and clear _isGameStarted.
        /// </summary>
        public void RestartRun()
        {
            var previousHero = _hero;
            ExecuteCharacterRunEndBehaviours();
            OnRunEnd?.Invoke();
            // ResetData drops the hero reference; keep it so ReloadCharacter replaces that hero.
            _hero = previousHero;

            Debug.Log("Restart Current Run");

            // Entities are queued for cleanup while systems are disabled, then systems are enabled
            // again so the restarted run has a working world.
            WorldContainer.DisableSystems();
            WorldContainer.QueueCleanEntities();

            WorldContainer.EnableSystems();
            _masterStateMachine.ChangeState(MasterGameState.MainGame);
            // The hero respawns at the default pose, without raising OnCharacterLoaded.
            ReloadCharacter(false);
            
            OnRunStart?.Invoke();

            // Floor 0 loads inside the Normal state change, with no transition-out, because no
            // transition-in was played for a restart.
            ProceedToLevel(0, false);
        }

        /// <summary>
        /// Only disables the world systems. Run state and the hero are left as they are.
        /// </summary>
        public void ExitGame()
        {
            WorldContainer.DisableSystems();
        }
        
        /// <summary>
        /// Works only from gameplay or the start area. Gameplay also clears the ECS world and
        /// raises OnRunEnd. The start area skips OnRunEnd and raises OnGoToMainMenuFromNonGame
        /// instead, and both paths reach ResetData.
        /// </summary>
        public void GoToMainMenu()
        {
            Debug.Log("Go To Main Menu from State " + _masterStateMachine.CurrentState);

            if (_masterStateMachine.CurrentState == MasterGameState.MainGame ||
                _masterStateMachine.CurrentState == MasterGameState.StartArea)
            {
                // Blocked during the final victory sequence, which holds _lockMenu until the
                // victory state is entered.
                if (_masterStateMachine.CurrentState == MasterGameState.MainGame && _lockMenu)
                {
                    return;
                }

                bool invokeRunEnd = true;

                if (_masterStateMachine.CurrentState == MasterGameState.MainGame)
                {
                    WorldContainer.DisableSystems();
                    WorldContainer.QueueCleanEntities();
                }
                else if (_masterStateMachine.CurrentState == MasterGameState.StartArea)
                {
                    invokeRunEnd = false;
                }

                // If no hero is loaded, TerminateRun does nothing, but the start area path still
                // raises OnGoToMainMenuFromNonGame.
                TerminateRun(invokeRunEnd);

                if (!invokeRunEnd)
                {
                    OnGoToMainMenuFromNonGame?.Invoke();
                }

                MMGameEvent.Trigger("ExitArea");

                _masterStateMachine.ChangeState(MasterGameState.MainMenu);
                mainMenuManager.LoadMenu();
            }
        }

        /// <summary>
        /// Has an effect only during gameplay. It clears the world, ends the run with OnRunEnd and
        /// then invokes the main menu's start-game action.
        /// </summary>
        public void GoToCharacterSelect()
        {
            Debug.Log("Go To Start Area from State " + _masterStateMachine.CurrentState);

            if (_masterStateMachine.CurrentState == MasterGameState.MainGame)
            {
                WorldContainer.DisableSystems();
                WorldContainer.QueueCleanEntities();
                TerminateRun();

                MMGameEvent.Trigger("ExitArea");

                mainMenuManager.StartGame();
            }
        }

        #endregion
        /// <summary>
        /// Debug keys work only in non-release builds. The Back and pause handling and the timers
        /// below them run in every build.
        /// </summary>
        void Update()
        {
            if (!_gameConfig.isReleaseBuild)
            {
                if (Input.GetKeyDown(KeyCode.H))
                {
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        var hud = FindObjectOfType<UIHUD>();
                        if (hud)
                        {
                            hud.ShowUIHUD(!hud.IsShow);
                            _shouldShowHUD = hud.IsShow;
                        }
                    }
                    else
                    {
                        var dpsText = FindObjectOfType<UIDisplayStats>();
                        if (dpsText)
                        {
                            dpsText.ToggleDPSText();
                        }
                    }
                }


                if (Input.GetKeyDown(KeyCode.F7))
                {
                    characterManager.AddPermanentPowerUp(new Powerup
                    {
                        powerupStatID = PowerUpStatID.EffectChance,
                        value = 1000f
                    });
                    characterManager.AddPermanentPowerUp(new Powerup
                    {
                        powerupStatID = PowerUpStatID.ArmorFlatIncrease,
                        value = 1000f
                    });
                    characterManager.AddPermanentPowerUp(new Powerup
                    {
                        powerupStatID = PowerUpStatID.BonusAttack,
                        value = 1000f
                    });
                    characterManager.RebuildStat();
                }

                if (Input.GetKeyDown(KeyCode.F4))
                {
                    characterManager.RestoreHealthpoint(999, true, true, source:HealthRestorationSource.MovementDevice);
                }

                if (Input.GetKeyDown(KeyCode.Alpha5))
                {
                    if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.LeftShift))
                    {
                        // Holding Alt or Shift with 5 decreases the level index; 5 alone increases
                        // it. The value is not clamped.
                        levelManager.CurrentLevel--;
                        Debug.Log("Decease One Level => " + levelManager.CurrentLevel);
                    }
                    else
                    {
                        levelManager.CurrentLevel++;
                        Debug.Log("Increase One Level => " + levelManager.CurrentLevel);
                    }
                }

                if (Input.GetKeyDown(KeyCode.Alpha6))
                {
                    levelManager.CurrentLevel = 18;
                    Debug.Log("Set Level => " + levelManager.CurrentLevel);
                }

                // P and O change time scale directly, without the game state machine. O does not
                // raise OnUnpauseGame.
                if (Input.GetKeyDown(KeyCode.P))
                {
                    PauseGame();
                }

                if (Input.GetKeyDown(KeyCode.O))
                {
                    UnpauseGameInner();
                }

                if (Input.GetKeyDown(KeyCode.Period))
                {
                    DataManager.Instance.AddMaterial(100, 100);
                }

                if (Input.GetKeyDown(KeyCode.Comma))
                {
                    DataManager.Instance.SubMaterial(100, 100);
                }

                if (Input.GetKeyDown(KeyCode.A))
                {
                    if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                    {
                        CollectorManager.Instance.UnlockAll(false);
                    }
                }

                if (Input.GetKeyDown(KeyCode.Z))
                {
                    if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                    {
                        CollectorManager.Instance.LockAll();
                        CollectorManager.Instance.ResetData();
                    }
                }

                // This uses GetKey, so the unlocked-item reset repeats on every frame the key is
                // held.
                if (Input.GetKey(KeyCode.Semicolon))
                {
                    DataManager.Instance.ResetUnlockedItem();
                }

                if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKeyDown(KeyCode.C))
                    {
                        DataManager.Instance.ResetSaveDifficulty();
                    }
                }

                if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKeyDown(KeyCode.D))
                    {
                        foreach (var unlockedCharacterData in CollectorManager.Instance.UnlockedCharacters)
                        {
                            DataManager.Instance.SaveDifficulty(new DifficultyCharacterData() { characterID = unlockedCharacterData.characterID, maxDifficulty = DifficultyID.Nightmare});
                        }
                    }
                }
                
                if (Input.GetKeyDown(KeyCode.J))
                {
                    CollectorManager.Instance.DevUnlockAll();
                }

                if (Input.GetKeyDown(KeyCode.X))
                {
                    if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                    {
                        var camProf = FindObjectOfType<CameraProfileManager>();
                        if (camProf)
                        {
                            camProf.SwitchNextCameraProfile();
                        }
                    }
                    else
                    {
                        DoTrailerZoomEffect();
                    }
                }

                // These cheats act on the live run, so they work only while the master state is
                // gameplay.
                if (_masterStateMachine.CurrentState == MasterGameState.MainGame)
                {
                    if (Input.GetKeyDown(KeyCode.G))
                    {
                        characterManager.AddGold(1000, false);
                    }

                    if (Input.GetKeyDown(KeyCode.Minus))
                    {
                        characterManager.DamagePosition = Vector3.zero;
                        characterManager.AddDamage(10);
                    }

                    if (Input.GetKeyDown(KeyCode.R) && characterManager.IsHeroDead)
                    {
                        characterManager.Revive();
                    }

                    if (Input.GetKeyDown(KeyCode.RightBracket))
                    {
                        // Advances the level timer by 60 seconds with Left Shift held, otherwise
                        // by 10.
                        levelManager.ElapsedTime += Input.GetKey(KeyCode.LeftShift) ? 60 : 10;
                    }

                    if (Input.GetKeyDown(KeyCode.V) && gameStateMachine.IsState(GameState.Normal))
                    {
                        FindObjectOfType<AutoSpawnManager>().WinFloor();
                        FindObjectOfType<LevelManager>().EmitEventEndLevel();
                        characterManager.HandleEndLevel();
                    }

                    if (Input.GetKeyDown(KeyCode.K))
                    {
                        if (Input.GetKey(KeyCode.LeftAlt))
                        {
                            BurnAll();
                        }
                        else
                        {
                            KillAll(true, true);
                        }
                    }

                    if (Input.GetKeyDown(KeyCode.L))
                    {
                        characterManager.TestLevelUp();
                    }

                    if (Input.GetKeyDown(KeyCode.U))
                    {
                        if (!_hero.IsInvulnerability)
                        {
                            _hero.SetImmunity(9999f, true);
                        }
                        else
                        {
                            _hero.SetImmunity(0, false);
                        }
                    }

                    if (Input.GetKeyDown(KeyCode.Slash))
                    {
                        SimulateMagnet();
                    }

                    if (Input.GetKeyDown(KeyCode.C) && gameStateMachine.IsState(GameState.Normal))
                    {
                        FindObjectOfType<LevelManager>().SpawnChestTest(_hero.transform.position);
                    }

                    // Holding S while pressing Up or Down adds a permanent armor percentage
                    // power-up of +10 or -10 and rebuilds the stats.
                    if (Input.GetKey(KeyCode.S) && Input.GetKeyDown(KeyCode.UpArrow))
                    {
                        Powerup p = new Powerup()
                        {
                            powerupStatID = PowerUpStatID.ArmorPercentageIncrease,
                            value = 10,
                        };

                        characterManager.AddPermanentPowerUp(p);
                        characterManager.RebuildStat();
                    }

                    if (Input.GetKey(KeyCode.S) && Input.GetKeyDown(KeyCode.DownArrow))
                    {
                        Powerup p = new Powerup()
                        {
                            powerupStatID = PowerUpStatID.ArmorPercentageIncrease,
                            value = -10,
                        };

                        characterManager.AddPermanentPowerUp(p);
                        characterManager.RebuildStat();
                    }
                }

                if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.C))
                {
                    var capture = FindObjectOfType<MapGeneratorV2>();
                    if (capture)
                    {
                        capture.CaptureMemoryProfiler();
                    }
                }

                if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKeyDown(KeyCode.R))
                    {
                        var mg = FindObjectOfType<MapGeneratorV2>();
                        if (mg)
                        {
                            mg.RollAllTheme(new List<SetRule>());
                        }
                    }
                }
            }

            // Back does nothing during a transition. While paused with settings closed it
            // unpauses. From a pop-up it hides the pop-up and returns to the pause state.
            if (UIGetInputRewired.Instance.GetButtonDown("Back"))
            {
                if (isTransitioning)
                {
                    return;
                }

                if (gameStateMachine.IsState(GameState.Paused))
                {
                    if (!uiSettings.IsShown())
                    {
                        UnpauseGame();
                        usingKey = true;
                        return;
                    }
                }
                else if (gameStateMachine.IsState(GameState.PopUp))
                {
                    popUpManager.Hide();
                    gameStateMachine.ChangeState(gameStateMachine.statePause, () => { });
                    return;
                }
            }
            else
            {
                usingKey = false;
            }

            if (_masterStateMachine.CurrentState == MasterGameState.MainGame)
            {
                // Pausing is only allowed from Normal. Time stops only after the state machine has
                // entered the pause state.
                if (UIGetInputRewired.Instance.GetButtonDown("Pause Game"))
                {
                    if (gameStateMachine.IsState(GameState.Normal))
                    {
                        gameStateMachine.ChangeState(gameStateMachine.statePause, () =>
                        {
                            // Pause the game
                            PauseGame();
                        });
                    }
                }

                // The run timer counts only active play, Normal or EndOfLevel, while elapsedTime
                // counts every gameplay frame.
                if (gameStateMachine.IsState(GameState.Normal) || gameStateMachine.IsState(GameState.EndOfLevel))
                {
                    runTime += Time.deltaTime;
                }

                elapsedTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// The zoom feedback prefab is loaded from Resources and created as a child the first time
        /// only. Later calls reuse it.
        /// </summary>
        void DoTrailerZoomEffect()
        {
            if (_cameraZoomFeedbackComp == null)
            {
                var ccp = Resources.Load<GameObject>("CameraZoomFeedback");
                _cameraZoomFeedbackComp = Instantiate(ccp, transform).GetComponent<MMF_Player>();

                _cameraZoomFeedbackComp.Initialization();
            }

            _cameraZoomFeedbackComp.RefreshCache();
            _cameraZoomFeedbackComp.PlayFeedbacks();
        }

        /// <summary>
        /// Marks every entity with an AttractorComponent as attracted, reads and logs its physics
        /// mass data, and disposes the temporary array.
        /// </summary>
        private void SimulateMagnet()
        {
            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

            var query = entityManager.CreateEntityQuery(typeof(AttractorComponent));

            var entities = query.ToEntityArray(Allocator.Temp);

            foreach (var entity in entities)
            {
                var data = entityManager.GetComponentData<AttractorComponent>(entity);
                data.attracted = true;
                entityManager.SetComponentData(entity, data);

                var massData = entityManager.GetComponentData<Unity.Physics.PhysicsMass>(entity);
                massData.InverseMass = 0;
                massData.InverseInertia = 0;

                Debug.Log("iskinematic " + massData.IsKinematic);
            }

            entities.Dispose();
        }

        /// <summary>
        /// Adds a Burn effect, duration 3 and value 3, to every unit with a status buffer that has
        /// no Burn yet. Existing Burn entries are left unchanged.
        /// </summary>
        void BurnAll()
        {
            Debug.Log("BurnAll!");
            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

            var query = entityManager.CreateEntityQuery(typeof(UnitMoveComponent),
                typeof(StatusEffectComponent));

            var entities = query.ToEntityArray(Allocator.Temp);

            foreach (var entity in entities)
            {
                var statusBuffer = entityManager.GetBuffer<StatusEffectComponent>(entity);

                var hasBurn = -1;

                for (int i = 0; i < statusBuffer.Length; i++)
                {
                    if (statusBuffer[i].statusID == StatusEffectID.Burn)
                    {
                        hasBurn = i;
                        break;
                    }
                }

                if (hasBurn == -1)
                {
                    statusBuffer.Add(new StatusEffectComponent
                    {
                        statusID = StatusEffectID.Burn,
                        duration = 3,
                        value = 3
                    });
                }
            }
        }

        /// <summary>
        /// Sets the die flag on each entity with UnitMoveComponent. With killBoss false, entities
        /// flagged as bosses are skipped.
        /// </summary>
        public void KillAll(bool killBoss = true, bool killBreakable = false)
        {
            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

            var query = entityManager.CreateEntityQuery(typeof(UnitMoveComponent));

            var entities = query.ToEntityArray(Allocator.Temp);

            foreach (var entity in entities)
            {
                var data = entityManager.GetComponentData<UnitMoveComponent>(entity);

                if (data.isBoss && !killBoss)
                {
                    continue;
                }

                data.die = true;
                entityManager.SetComponentData(entity, data);
            }

            Debug.Log("KillALL!");
        }

        /// <summary>
        /// Without a hero this returns the origin. Otherwise it returns the hero's camera tracking
        /// position, not necessarily its transform position.
        /// </summary>
        public Vector3 GetTargetPosition()
        {
            if (_hero == null)
            {
                return Vector3.zero;
            }

            return _hero.CameraTrackingPosition();
        }


        /// <summary>
        /// Both setters write straight to the hero transform, so a hero must be loaded.
        /// </summary>
        public void SetTargetPosition(Vector3 pos)
        {
            _hero.transform.position = pos;
        }

        public void SetTargetRotation(Quaternion rotation)
        {
            _hero.transform.rotation = rotation;
        }


        /// <summary>
        /// Returns the same point as GetTargetPosition, as a Unity.Mathematics float3.
        /// </summary>
        public Unity.Mathematics.float3 TargetPosition3
        {
            get
            {
                if (_hero == null) return Unity.Mathematics.float3.zero;
                
                return new Unity.Mathematics.float3(_hero.CameraTrackingPosition());
            }
        }

        public Unity.Mathematics.float3 GetTargetForward()
        {
            if (_hero == null)
            {
                return Vector3.zero;
            }

            return _hero.CameraTrackingForward();
        }

        /// <summary>
        /// The aim direction is the camera tracking forward, and it is zero without a hero.
        /// </summary>
        public Unity.Mathematics.float3 GetTargetAimDir()
        {
            return GetTargetForward();
        }

        public Quaternion GetTargetQuaterion()
        {
            if (_hero == null)
            {
                return Quaternion.identity;
            }

            return _hero.CameraTrackingRotation();
        }


        /// <summary>
        /// Setting Time.timeScale to 0 also freezes the scaled-time waits in this class's
        /// coroutines until the game is unpaused.
        /// </summary>
        public void PauseGame()
        {
            Time.timeScale = 0f;
            isPaused = true;
            OnPauseGame?.Invoke();
        }

        void UnpauseGameInner()
        {
            // Restores time as 1 times the multiplier, so a multiplier of 0.5 gives half speed.
            Time.timeScale = 1 * timescaleMultiplier;
            isPaused = false;
        }

        /// <summary>
        /// Time resumes and OnUnpauseGame fires only after the state machine has reached Normal.
        /// </summary>
        public void UnpauseGame()
        {
            // Change game state
            gameStateMachine.ChangeState(gameStateMachine.stateNormal, () =>
            {
                UnpauseGameInner();
                OnUnpauseGame?.Invoke();
            });
        }

        public float TimescaleMultiplier
        {
            get => timescaleMultiplier;
            // While paused, the new multiplier is stored but Time.timeScale stays 0.
            // UnpauseGameInner applies it later.
            set
            {
                timescaleMultiplier = value;
                Time.timeScale = isPaused ? 0f : 1 * timescaleMultiplier;
            }
        }

        public bool IsCharacterSelected => DataManager.Instance.SelectedCharacter != null;
        /// <summary>
        /// Returns false in every case.
        /// </summary>
        public bool IsGameEnded => false;
        public bool IsFinalBossDie => _isFinalBossDie;

        /// <summary>
        /// Records the hit position before adding damage, so characterManager can use that position
        /// for this hit. The hits count is not used.
        /// </summary>
        public void AddDamage(float damage, int hits, Vector3 damagePosition)
        {
            characterManager.DamagePosition = damagePosition;
            characterManager.AddDamage(damage);
        }

        /// <summary>
        /// Passes along whether the character is stationary, so the statistics can tell kills made
        /// while standing still from kills made while moving.
        /// </summary>
        public void IncreaseKillCount(int c)
        {
            _statisticTracker.AddKillCount(c, characterManager.IsStationary);
        }

        public void IncreaseEliteKillCount(int c)
        {
            _statisticTracker.AddEliteKillCount(c);
        }

        public void SpawnBossChest(Vector3 location)
        {
        }

        public GameLevel CurrentGameLevel => default(GameLevel);

        /// <summary>
        /// Gets the elapsed time.
        /// </summary>
        /// <value>The elapsed time.</value>
        public float ElapsedTime => elapsedTime;

        /// <summary>
        /// Gets the run elapsed time.
        /// </summary>
        /// <value>The run time.</value>
        public float RunTime => runTime;

        /// <summary>
        /// '|' binds tighter than '&amp;&amp;'. The final branch needs either the last standard
        /// floor or isFinalVictory, and needs the final victory not yet started. With
        /// standardFloorCount 10, CurrentLevel 9 qualifies.
        /// </summary>
        public void ProceedToVictory(bool isFinalVictory = false)
        {
            if (levelManager.CurrentLevel >= _gameConfig.standardFloorCount - 1 | isFinalVictory && !_isFinalVictory)
            {
                _isFinalVictory = true;
                _lockMenu = true;

                if (_hero)
                {
                    _hero.PermanentImmunity = true;
                }

                OnFinalVictory?.Invoke();

                // After 0.2 seconds plus up to 1 second of attraction, the victory state is
                // entered. If a normal change is refused, it is forced, and then the menu lock is
                // released.
                StartCoroutine(AttractPickUpRoutine(1, 0.2f, () =>
                {
                    if (!GameStateMachine.Instance.ChangeState(GameStateMachine.Instance.victoryState))
                    {
                        GameStateMachine.Instance.ForceChangeState(GameStateMachine.Instance.victoryState);
                    }
                    
                    _lockMenu = false;
                }));
            }
            else
            {
                // Any other clear goes to the stage-victory state, forced if the normal change is
                // refused. Its entry starts LevelVictoryRoutine through HandleGameStateDidChange.
                if (!GameStateMachine.Instance.ChangeState(GameStateMachine.Instance.stageVictoryStage))
                {
                    GameStateMachine.Instance.ForceChangeState(GameStateMachine.Instance.stageVictoryStage);
                }
            }
        }

        /// <summary>
        /// True while the floor-clear sequence is running: waiting for pickups, end of level, or
        /// the final victory.
        /// </summary>
        public bool IsStageClearing => gameStateMachine.IsState(GameState.LevelVictoryWait)
                                       || gameStateMachine.IsState(GameState.EndOfLevel)
                                       || gameStateMachine.IsState(GameState.Victory);

        public bool IsEndOfLevelState => gameStateMachine.IsState(GameState.EndOfLevel);

        public float DamageNumberScale => _damageNumberScale.Value;

        bool _shouldShowHUD = true;
        public bool ShouldShowHUD => _shouldShowHUD;

        /// <summary>
        /// Loads the next zero-based level with a transition. The collector event reports the
        /// one-based floor reached: from CurrentLevel 2 it loads index 3 and reports 4.
        /// </summary>
        public void ProceedToNextLevel()
        {
            int currentLevel = levelManager.CurrentLevel + 1;
            ProceedToLevel(currentLevel, true);

            _unlockStatusProvider.ProcessEvent(new CollectorEvent()
            {
                eventType = CollectorEventType.Floor,
                characterID = CurrentCharacterData.characterID,
                value = currentLevel + 1,
                difficultyID = (int)CurrentDifficultyModifier.difficultyID
            });
        }

        /// <summary>
        /// All loading runs in the callback after the Normal state is entered. The camera refollows
        /// the kept hero transform, and weapons sync before the level starts.
        /// </summary>
        void ProceedToLevel(int level, bool transition)
        {
            gameStateMachine.ChangeState(gameStateMachine.stateNormal, () =>
            {
                levelManager.LoadLevel(level);
                SetVirtualCameraDamping(0, 0, 0);

                UpdateTargetTransform(targetTransform);

                characterManager.SynchronizeWeapons();
                levelManager.StartLevel();

                uiInventoryManagement.Hide();

                MMGameEvent.Trigger("NextFloor");

                // The transition-out runs only when the caller asks for it. On the next-floor
                // path, that closes the transition opened in LevelVictoryRoutine.
                if (transition)
                {
                    _transitionManager.TransitionOut(1);
                    _transitionManager.TransitionOut(0);
                }
            });
        }

        /// <summary>
        /// Only a CinemachineTransposer body is changed. With any other body type on the camera,
        /// this does nothing.
        /// </summary>
        public void SetVirtualCameraDamping(float xDamping, float yDamping, float zDamping)
        {
            CinemachineTransposer transposer = _trackingCamera.GetCinemachineComponent<CinemachineTransposer>();

            if (transposer != null)
            {
                transposer.m_XDamping = xDamping;
                transposer.m_YDamping = yDamping;
                transposer.m_ZDamping = zDamping;
            }
        }

        /// <summary>
        /// Only "FinalBossDie" is handled, and it sets the flag that IsFinalBossDie exposes.
        /// </summary>
        public void OnMMEvent(MMGameEvent eventType)
        {
            if (eventType.EventName == "FinalBossDie")
            {
                _isFinalBossDie = true;
            }
        }

        void SetButtonVictoryInteractable()
        {
            MMGameEvent.Trigger("SetButtonsVictoryInteractable");
        }

        /// <summary>
        /// Showing settings stops the main menu hover animation and tells OnUISetting listeners
        /// that settings are open.
        /// </summary>
        public void ShowUISettings()
        {
            uiSettings.ShowSelf();
            eventOnMainMenuHoverAnimation?.Invoke(false);

            OnUISetting?.Invoke(true);
        }

        public void HideUISettings()
        {
            uiSettings.HideSelf();
            eventOnMainMenuHoverAnimation?.Invoke(true);

            OnUISetting?.Invoke(false);

            // Closing settings during gameplay or in the start area forces the pause state, so the
            // player returns to the pause menu rather than to play.
            if (CurrentMasterGameState == MasterGameState.MainGame || CurrentMasterGameState == MasterGameState.StartArea)
            {
                gameStateMachine.ForceChangeState(gameStateMachine.statePause);
            }
        }

        /// <summary>
        /// The enum value serves both as the saved value and as the QualitySettings level index.
        /// VFX quality is derived from it, and listeners are told only during gameplay.
        /// </summary>
        public void SetGraphicQuality(GraphicQuality quality, bool updatePlayerPref = true)
        {
            if (updatePlayerPref)
            {
                PlayerPrefs.SetInt("graphicQuality", (int)quality);
            }

            QualitySettings.SetQualityLevel((int)quality);
            _currentGraphicQuality = quality;

            SetVfxQuality(quality);

            if (CurrentMasterGameState != MasterGameState.MainGame)
            {
                return;
            }

            eventGraphicQualityChanged?.Invoke();
        }

        public int GetCurrentGraphicQuality()
        {
            return (int)CurrentGraphicQuality;
        }

        public void SetVfxQuality(GraphicQuality quality)
        {
            // Quality levels below 2 mean low VFX: values 0 and 1 give Low, and 2 or higher give
            // High.
            _currentVfxQuality = ((int)quality) < 2 ? VfxQuality.Low : VfxQuality.High;
        }

        public bool IsVfxHighQuality()
        {
            return CurrentVfxQuality == VfxQuality.High;
        }

        /// <summary>
        /// Writes the scale to disk at once with PlayerPrefs.Save, so it survives a crash before
        /// the game quits.
        /// </summary>
        public void OnDamageNumberScaleChange(float value)
        {
            PlayerPrefs.SetFloat("DamageNumberScale", value);
            PlayerPrefs.Save();
        }
    }
}
