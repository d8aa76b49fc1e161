/*
 * Builds a themed dungeon room at runtime: it rolls a rule for each map layer, loads the matching
 * assets through Addressables and hands them, with room size and trap settings, to a generator
 * graph. StartSpawnMap clears the old map and runs the layout node, whose completion callback
 * instantiates every prop under named grouping parents, main room first and then each side room.
 * HandleOnSpawnPropDone then adds colliders, effects and lights, recentres the map, registers
 * obstacles with the spawners and the vector field, and converts chosen objects to ECS entities.
 * Run end clears the map and releases every loaded asset, and camera profiles swap wall materials
 * for see-through ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.FSM;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
using VContainer;
using Hash128 = Unity.Entities.Hash128;
using Random = UnityEngine.Random;
using RaycastHit = UnityEngine.RaycastHit;
using RenderSettings = UnityEngine.RenderSettings;

namespace NORDEVEX.DungeonGenerator
{
    public class MapGeneratorV2 : MonoBehaviour, IMapGeneratorV2
    {
        #region Generate Map Data

        /// <summary>
        /// Key used both to pick the entry of themeDataRefByType in GetThemeDataRef and as the
        /// outer key of both load caches. StartSpawnMap overwrites it before any reroll, so a
        /// reroll inside StartSpawnMap uses the new type, while HandleOnRunStart uses whatever
        /// value is current.
        /// </summary>
        [SerializeField] private ThemeType _currentThemeType;
        [SerializeField] private List<ThemeDataByType> themeDataRefByType;

        /// <summary>
        /// Addressable references for the current theme type, copied from themeDataRefByType.
        /// GetThemeDataRef and HandleOnRunEnd release a held reference before dropping it, so each
        /// loaded asset is released once before the next one is chosen.
        /// </summary>
        private AssetReferenceT<RollThemeData> currentRollThemeDataRef;
        private AssetReferenceT<SideRoomThemeData> currentSideRoomThemeDataRef;

        /// <summary>
        /// Loaded results of the two references above; RollAllTheme reloads both on every call and
        /// HandleOnRunEnd sets them to null.
        /// </summary>
        private RollThemeData _rollThemeData;
        private SideRoomThemeData _sideRoomThemeData;

        /// <summary>
        /// Graph whose node list SpawnRoom searches by node type: it needs a GenerateRoomLayout
        /// node to start a build and a FinalizeDataNode to read the result from.
        /// </summary>
        [SerializeField] private MapGeneratorGraph mapGenerator;

        #region Config Light

        /// <summary>
        /// Per-importance chances used by ConfigureLightMainRoom and ConfigureLightSideRoom; a null
        /// or empty list keeps every light on in deferred mode.
        /// </summary>
        [SerializeField] private List<LightImportanceInfo> lightMainRoomImportanceInfos;
        [SerializeField] private List<LightImportanceInfo> lightSideRoomImportanceInfos;

        #endregion
        
        #region TrapConfigData

        /// <summary>
        /// _trapConfigDefault is what HandleOnRunEnd restores. _trapConfig is replaced by
        /// StartSpawnMap only when a non-null config is passed, and is null until one of those
        /// happens, in which case GetTrapConfigData builds a fallback selector.
        /// _trapConfigDataSelector holds the selector chosen for the level of the current build.
        /// </summary>
        [SerializeField] private TrapConfig _trapConfigDefault;
        private TrapConfig _trapConfig;
        private TrapConfigDataSelector _trapConfigDataSelector;

        #endregion
        
        /// <summary>
        /// Input shared with the layout node: StartSpawnMap writes the room size, level, tile size
        /// and rolled theme data here before SpawnRoom, and SpawnProp, GenerateCollider and
        /// ConfigPropObstacle read its sizes back. HandleOnRunEnd calls ClearData on it.
        /// </summary>
        [SerializeField] private InitializeData _initializeData;

        /// <summary>
        /// Build gate: SpawnRoom sets it false and the BuildData completion callback sets it true,
        /// so StartSpawnMap refuses to start a second build while one is still waiting for its
        /// callback. HandleOnRunEnd also resets it to true.
        /// </summary>
        private bool _canStartBuild = true;

        /// <summary>
        /// Result of the last finished build, read from the FinalizeDataNode in the build callback
        /// and set back to null by ClearMap after its side theme graph references are released.
        /// </summary>
        private MainRoomFinalizeData _finalizeData;

        /// <summary>
        /// Prefabs for the floor collider and the four boundary boxes built by GenerateCollider;
        /// either may be null, which skips that part.
        /// </summary>
        [SerializeField] private GameObject floorColliderPrefab;
        [SerializeField] private GameObject outSideColliderPrefab;

        /// <summary>
        /// When set, GenerateCollider keeps its colliders as GameObjects without converting them to
        /// entities, and HandleOnSpawnPropDone skips ConfigPropObstacle.
        /// </summary>
        [SerializeField] private bool debugInEditor;
        [SerializeField] private bool debugDraw;
        /// <summary>
        /// Source materials that ChangeMaterial recognises by reference on spawned props.
        /// Initialize makes a per-instance clone of each non-null one, and those clones are what
        /// StartSpawnMap and Update write shader properties to.
        /// </summary>
        [SerializeField] private Material mapMaterial;
        [SerializeField] private Material mapMaterialNotSeeThrough;
        [SerializeField] private Material uvShiftMaterial;
        [SerializeField] private Material materialXRayProp;
        [SerializeField] private bool useSeeThroughWallMaterial;
        [SerializeField] private Material seeThroughWallMaterial;
        [SerializeField] private bool cloneSeeThroughWallMaterial;
        /// <summary>
        /// Names of grouping children under the main room parent that CheckSeeThroughSide collects.
        /// SpawnProp names these groups after prop data names or "Decor &lt;type&gt;", so entries
        /// must match those names exactly.
        /// </summary>
        [SerializeField] private List<string> objSeeThroughLeftSideName;
        [SerializeField] private List<string> objSeeThroughDownSideName;

        private Material _seeThroughWallMaterialClone;
        private Material _notSeeThroughWallMaterialClone;
        private Material _mapMaterialClone;
        private Material _uvShiftMaterialClone;
        private Material _materialXRayPropClone;

        /// <summary>
        /// Cached shader property id for _XrayPos, written every frame by Update on the see-through
        /// clone.
        /// </summary>
        private static int xRayPosID = Shader.PropertyToID("_XrayPos");
        /// <summary>
        /// Added, in viewport units, to the hero's viewport position before it is sent to _XrayPos.
        /// </summary>
        [SerializeField] private Vector2 offsetSeeThroughPosition;

        /// <summary>
        /// When false, side room parents stay as GameObjects instead of being converted to entities
        /// at the end of HandleOnSpawnPropDone.
        /// </summary>
        [SerializeField] private bool _instantiateAllEntity = true;

        private EntityManager _entityManager;
        /// <summary>
        /// Blob store passed to the GameObject conversion settings in GenerateCollider; created in
        /// Initialize and disposed in OnDestroy.
        /// </summary>
        private BlobAssetStore _blobAssetStore;

        private VectorFieldSystem _vectorFieldSystem;
        private DeferredRenderMode _deferredRenderMode;
        /// <summary>
        /// Filled by SpawnProp as props are instantiated and read after the build: obstacles by
        /// ConfigPropObstacle, light holders by ConfigureLight. ClearMap empties them before the
        /// next build.
        /// </summary>
        private List<PropSpawnedData> _propsObstacle = new List<PropSpawnedData>();
        private List<PropSpawnedData> _trapProp = new List<PropSpawnedData>();

        private List<PropSpawnedData> _lightPropMainRoom = new List<PropSpawnedData>();
        private List<PropSpawnedData> _lightPropSideRoom = new List<PropSpawnedData>();

        /// <summary>
        /// One record per entity this class converted, so ClearMap can destroy each one that still
        /// exists.
        /// </summary>
        private List<PropEntitiesData> _propEntities = new List<PropEntitiesData>();
        private AutoSpawnManager _autoSpawnManager;

        private IStageController _stageController;
        private IEntityPropProvider _entityPropProvider;

        private IChestSpawner _chestSpawner;
        private ISpawnPropManager _spawnPropManager;
        private ILightEffectManager _lightEffectManager;
        private IGameStateProvider _gameStateProvider;
        private ICameraProfileManager _cameraProfileManager;
        private IHeroPositionProvider _heroPositionProvider;
        private MasterGameStateMachine _masterStateMachine;
        private Camera _mainCamera;
        /// <summary>
        /// Grouping transforms collected by CheckSeeThroughSide for the main room;
        /// HandleOnCameraProfileChange swaps their materials and ClearMap empties both lists.
        /// </summary>
        private List<Transform> _objSeeThroughLeftSide = new List<Transform>();
        private List<Transform> _objSeeThroughDownSide = new List<Transform>();

        /// <summary>
        /// Floor and boundary collider objects and their converted entities from the last
        /// GenerateCollider call. ClearMap destroys the entities that still exist, and
        /// GenerateCollider starts both lists afresh.
        /// </summary>
        private List<GameObject> _colliderOutSide = new List<GameObject>();
        private List<Entity> _colliderOutSideEntity = new List<Entity>();
        /// <summary>
        /// Colliders registered through AddPositionCollider, bucketed by the tile cell that floor(x
        /// / tileSize), floor(z / tileSize) gives for their position, so IsColliderWithMap only
        /// scans one bucket.
        /// </summary>
        private Dictionary<Vector2Int, List<PositionCollider>> _positionCollider = new();

        /// <summary>
        /// Random source for the theme rolls; RollAllTheme creates a new one on each call.
        /// </summary>
        private URandom _uRandom;

        /// <summary>
        /// Rule chosen for each map layer by the last RollAllTheme; HandleOnRunEnd resets all nine
        /// to None.
        /// </summary>
        private ThemeRuleType _wallRuleType;
        private ThemeRuleType _wallDepthRuleType;
        private ThemeRuleType _floorRuleType;
        private ThemeRuleType _floorObstacleRuleType;
        private ThemeRuleType _trapRuleType;
        private ThemeRuleType _decorRuleType;
        private ThemeRuleType _spawnPropRuleType;
        private ThemeRuleType _environmentEffectType;
        private ThemeRuleType _colorMapType;

        /// <summary>
        /// Every Addressable reference loaded through GetThemeVariantData or GetThemeSpawnPropData
        /// during the run, each recorded once; HandleOnRunEnd releases them all and empties both
        /// lists.
        /// </summary>
        private List<AssetReferenceT<ThemeVariantDataSO>> _managedThemeVariantSoRef = new List<AssetReferenceT<ThemeVariantDataSO>>();
        private List<AssetReferenceT<SpawnPropData>> _managedSpawnPropDataRef = new List<AssetReferenceT<SpawnPropData>>();
        private List<ParticleSystem> _particleSystemTurnOffWhenSeeThrough = new List<ParticleSystem>();

        /// <summary>
        /// Theme variant assets picked by the last roll. StartSpawnMap assigns this same list
        /// instance to _initializeData, and RollAllTheme empties and refills it in place rather
        /// than replacing it.
        /// </summary>
        private List<ThemeVariantDataSO> _currentThemeData = new List<ThemeVariantDataSO>();
        private SpawnPropData _spawnPropData;
        private List<EnvironmentEffectConfig> _environmentEffectConfig = new List<EnvironmentEffectConfig>();
        /// <summary>
        /// UV shift from the rolled colour theme, pushed to every cloned material after each
        /// SpawnRoom.
        /// </summary>
        private Vector2 _currentUVShift;

        /// <summary>
        /// Parent transforms of the side rooms built in the current map, converted to entities in
        /// HandleOnSpawnPropDone.
        /// </summary>
        private List<GameObject> _sideRoomObject = new List<GameObject>();

        /// <summary>
        /// Load caches keyed by theme type, then layer id from GetIDTheme, then rule. A null value
        /// marks a key that was tried and produced nothing; HandleOnRunEnd clears both.
        /// </summary>
        private Dictionary<ThemeType, Dictionary<int, Dictionary<ThemeRuleType, ThemeVariantDataSO>>> _themeHadLoaded = new Dictionary<ThemeType, Dictionary<int, Dictionary<ThemeRuleType, ThemeVariantDataSO>>>();
        private Dictionary<ThemeType, Dictionary<int, Dictionary<ThemeRuleType, SpawnPropData>>> _spawnPropDataHadLoaded = new Dictionary<ThemeType, Dictionary<int, Dictionary<ThemeRuleType, SpawnPropData>>>();

        /// <summary>
        /// Last profile received from the camera profile manager; Update reads it every frame and
        /// HandleOnSpawnPropDone re-applies it to a new map.
        /// </summary>
        private VirtualCameraProfile _currentCameraProfile;

        #endregion

        #region Public Variables

        /// <summary>
        /// OnSpawnPropDone fires from the build callback after main and side room props are
        /// instantiated; OnEntityInitiated fires from ConfigPropObstacle for each obstacle prop
        /// turned into an entity.
        /// </summary>
        public event Action OnSpawnPropDone;
        public event Action<Entity, PropData> OnEntityInitiated;

        /// <summary>
        /// Null from ClearMap until the next build callback assigns it.
        /// </summary>
        public MainRoomFinalizeData FinalizeData => _finalizeData;

        /// <summary>
        /// True only when the theme type is Library and both the floor and the trap layers rolled
        /// that rule; after HandleOnRunEnd both rules are None, so these stay false until the next
        /// roll.
        /// </summary>
        public bool IsLibraryWoodMap =>
            _currentThemeType == ThemeType.Library && _floorRuleType == ThemeRuleType.Wood && _trapRuleType == ThemeRuleType.Wood;

        public bool IsLibraryBrickMap =>
            _currentThemeType == ThemeType.Library && _floorRuleType == ThemeRuleType.Brick && _trapRuleType == ThemeRuleType.Brick;

        public bool IsDefaultMap => _currentThemeType == ThemeType.Default;
        
        #endregion

        /// <summary>
        /// Set at the end of Initialize; Awake checks it so the setup runs once.
        /// </summary>
        public bool Initialized { get; private set; }

        #region MonoBehaviour Callback

        /// <summary>
        /// Initialises at once if the ECS world already exists, otherwise defers Initialize to the
        /// world-created event, because Initialize reads World.DefaultGameObjectInjectionWorld.
        /// </summary>
        private void Awake()
        {
            if (!Initialized)
            {
                if (TAGameManager.Instance.IsECSWorldInitialized)
                {
                    Initialize();
                    return;
                }

                TAGameManager.Instance.eventEcsWorldCreated += Initialize;
            }
        }

        /// <summary>
        /// Resolves every collaborator from the shared container, hooks the run, victory, camera
        /// and render-mode events, and clones the configured materials. The clones give this map
        /// its own copies, so the later _UVShift and _XrayPos writes do not change the source
        /// material assets that other objects use.
        /// </summary>
        private void Initialize()
        {
            _autoSpawnManager = FindObjectOfType<AutoSpawnManager>();

            _stageController = CoreLifetimeScope.SharedContainer.Resolve<IStageController>();
            _entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
            _chestSpawner = CoreLifetimeScope.SharedContainer.Resolve<IChestSpawner>();
            _spawnPropManager = CoreLifetimeScope.SharedContainer.Resolve<ISpawnPropManager>();
            _lightEffectManager = CoreLifetimeScope.SharedContainer.Resolve<ILightEffectManager>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _cameraProfileManager = CoreLifetimeScope.SharedContainer.Resolve<ICameraProfileManager>();
            _heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();

            _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            _blobAssetStore = new BlobAssetStore();

            // The vector field system receives enemy-avoid obstacles in ConfigPropObstacle and is
            // reset by ClearMap.
            _vectorFieldSystem = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<VectorFieldSystem>();
            _deferredRenderMode = FindObjectOfType<DeferredRenderMode>();
            // A render mode change re-runs ConfigureLight with the new mode, turning light props
            // on or off.
            if (_deferredRenderMode)
            {
                _deferredRenderMode.OnChangeDeferredRenderMode += ConfigureLight;
            }

            // HandleOnSpawnPropDone is attached here, so the post-build steps only run for builds
            // started after Initialize.
            OnSpawnPropDone += HandleOnSpawnPropDone;
            _gameStateProvider.OnRunStart += HandleOnRunStart;
            _gameStateProvider.OnRunEnd += HandleOnRunEnd;
            _autoSpawnManager.eventVictory += HandleOnVictory;
            _cameraProfileManager.EventChangeCameraProfile += HandleOnCameraProfileChange;

            _uRandom = URandom.CreateSeeded();

            // The see-through clone is only made up front when cloning is enabled;
            // CheckSeeThroughSide makes one later if it is still missing when a main room needs
            // it.
            if (useSeeThroughWallMaterial && cloneSeeThroughWallMaterial && seeThroughWallMaterial != null)
            {
                _seeThroughWallMaterialClone = Instantiate(seeThroughWallMaterial);
            }

            if (mapMaterial != null)
            {
                _mapMaterialClone = Instantiate(mapMaterial);
            }
            
            if (uvShiftMaterial != null)
            {
                _uvShiftMaterialClone = Instantiate(uvShiftMaterial);
            }
            
            if (mapMaterialNotSeeThrough != null)
            {
                _notSeeThroughWallMaterialClone = Instantiate(mapMaterialNotSeeThrough);
            }

            if (materialXRayProp != null)
            {
                _materialXRayPropClone = Instantiate(materialXRayProp);
            }
            
            _mainCamera = Camera.main;

            Initialized = true;
        }

        /// <summary>
        /// Releases the blob assets used by collider conversion.
        /// </summary>
        private void OnDestroy()
        {
            _blobAssetStore.Dispose();
        }

        /// <summary>
        /// When the active profile follows the hero on x, projects the hero's position to viewport
        /// space each frame and writes it, plus offsetSeeThroughPosition, to _XrayPos on the
        /// see-through clone.
        /// </summary>
        private void Update()
        {
            if (_mainCamera != null && _currentCameraProfile != null && _currentCameraProfile.setXPosFollowHero)
            {
                var heroPosition = _heroPositionProvider.TargetPosition3;
                var posHero = (Vector3)heroPosition;
                var sp = _mainCamera.WorldToScreenPoint(posHero);
                var vp = _mainCamera.WorldToViewportPoint(posHero);

                if (_seeThroughWallMaterialClone != null)
                {
                    // Example: a hero at viewport (0.5, 0.4) with offset (0, 0.1) sends (0.5, 0.5,
                    // 0, 0); the z and w parts are set to zero.
                    var pos = new Vector2(vp.x, vp.y) + offsetSeeThroughPosition;
                    _seeThroughWallMaterialClone.SetVector(xRayPosID, new Vector4(pos.x, pos.y, 0, 0));
                }
            }
        }

        private void Cast(Vector3 heroPos)
        {
            var v = Vector3.Normalize(heroPos - _mainCamera.transform.position);
            var d = Vector3.Distance(heroPos, _mainCamera.transform.position);

            var p = Physics.CapsuleCastAll(_mainCamera.transform.position, heroPos, 10f, v, d);

            if (p.Length > 0)
            {
                var nameHit = "";
                for (int i = 0; i < p.Length; i++)
                {
                    RaycastHit hit = p[i];
                    var hitParSystem = hit.transform.GetComponentsInChildren<ParticleSystem>();
                    nameHit += " - " + hit.transform.gameObject.name;
                    if (hitParSystem.Length > 0)
                    {
                        for (int j = _particleSystemTurnOffWhenSeeThrough.Count - 1; j >= 0; j--)
                        {
                            var par = _particleSystemTurnOffWhenSeeThrough[j];
                            if (!hitParSystem.Contains(par))
                            {
                                par.Play();
                                _particleSystemTurnOffWhenSeeThrough.Remove(par);
                            }
                        }

                        foreach (var par in hitParSystem)
                        {
                            if (!_particleSystemTurnOffWhenSeeThrough.Contains(par))
                            {
                                par.Stop();
                                _particleSystemTurnOffWhenSeeThrough.Add(par);
                            }
                        }
                    }
                    else
                    {
                        for (int j = _particleSystemTurnOffWhenSeeThrough.Count - 1; j >= 0; j--)
                        {
                            var par = _particleSystemTurnOffWhenSeeThrough[j];
                            par.Play();
                            _particleSystemTurnOffWhenSeeThrough.Remove(par);
                        }
                    }
                }

                Debug.LogError($"{nameHit}");
            }
        }

        #endregion

        #region Event Callback

        /// <summary>
        /// Runs once per finished build, after all props exist. Order matters: colliders are placed
        /// before the map transform is moved, lights need the light lists SpawnProp filled, and
        /// obstacles and side rooms are converted last so their GameObjects can be deactivated.
        /// </summary>
        private void HandleOnSpawnPropDone()
        {
            // Re-applies the current profile so the see-through lists just collected by
            // CheckSeeThroughSide get the right materials.
            if (_currentCameraProfile != null)
            {
                HandleOnCameraProfileChange(_currentCameraProfile);
            }

            // Uses the room size from _initializeData, not the finalize data's map size, so the
            // colliders cover the main room footprint.
            GenerateCollider(transform, _initializeData.widthRoom, _initializeData.lenghtRoom, _initializeData.tileSize);
            GenerateEnvironmentFX();
            ConfigureLight(true);
            if (_lightEffectManager != null)
            {
                _lightEffectManager.InitializeLightEffects(transform);
            }

            // Recentres the room on the map's parent. Example: width 10, length 8 and tile size 4
            // give (-20, 0, -16), so the footprint spans -20..20 on x and -16..16 on z.
            transform.localPosition = new Vector3(
                -_initializeData.widthRoom,
                0,
                -_initializeData.lenghtRoom
            ) * _initializeData.tileSize / 2f;

            #region Collider Obstacle

            // Obstacles only reach the chest spawner, prop manager, vector field and enemy spawner
            // outside editor debug mode.
            if (!debugInEditor)
            {
                ConfigPropObstacle();
            }

            #endregion

            #region Instantiate Entity

            // Each side room parent is converted as one entity hierarchy and its GameObject is
            // deactivated once an entity exists; parents that were destroyed or whose conversion
            // gave no entity stay as they are.
            if (_sideRoomObject.Count > 0 && _instantiateAllEntity && Application.isPlaying)
            {
                foreach (var roomSideParentTransform in _sideRoomObject)
                {
                    if (roomSideParentTransform == null)
                        continue;

                    var entity = _entityPropProvider.ConvertEntity(roomSideParentTransform);
                    if (_entityManager.Exists(entity) && entity != Entity.Null)
                    {
                        // propData is left default because a side room record stands for a whole
                        // room, not one prop.
                        _propEntities.Add(new PropEntitiesData()
                        {
                            entity = entity,
                            propData = default(PropData),
                            propObject = roomSideParentTransform,
                            worldPosition = roomSideParentTransform.transform.position
                        });
                        roomSideParentTransform.gameObject.SetActive(false);
                    }
                }
            }

            #endregion
        }

        private void HandleOnVictory()
        {
        }

        /// <summary>
        /// An empty list makes RollAllTheme fall back to the roll data's own set rules.
        /// </summary>
        private void HandleOnRunStart()
        {
            RollAllTheme(new List<SetRule>());
        }

        /// <summary>
        /// Tears down everything one run built or loaded: the map, both load caches, the rolled
        /// rules, all Addressable references, the initialise data and the trap config, leaving the
        /// generator ready for the next HandleOnRunStart.
        /// </summary>
        private void HandleOnRunEnd()
        {
            // ClearMap runs first because it still needs _finalizeData to release the side theme
            // graph references.
            ClearMap();

            _themeHadLoaded.Clear();
            _spawnPropDataHadLoaded.Clear();
            _currentThemeData.Clear();
            _spawnPropData = null;

            #region Clear Rule Type

            // Resetting to None also makes IsLibraryWoodMap and IsLibraryBrickMap false until the
            // next roll.
            _wallRuleType = ThemeRuleType.None;
            _wallDepthRuleType = ThemeRuleType.None;
            _floorRuleType = ThemeRuleType.None;
            _floorObstacleRuleType = ThemeRuleType.None;
            _trapRuleType = ThemeRuleType.None;
            _decorRuleType = ThemeRuleType.None;
            _spawnPropRuleType = ThemeRuleType.None;
            _environmentEffectType = ThemeRuleType.None;
            _colorMapType = ThemeRuleType.None;

            #endregion

            #region UnLoad Theme Variant
            
            
            // Releases each reference recorded by GetThemeVariantData and GetThemeSpawnPropData;
            // the caches that held their assets were cleared above.
            if (_managedThemeVariantSoRef.Count > 0)
            {
                foreach (var themeVariantSoRef in _managedThemeVariantSoRef)
                {
                    themeVariantSoRef.ReleaseAsset();
                }
                _managedThemeVariantSoRef.Clear();
            }

            if (_managedSpawnPropDataRef.Count > 0)
            {
                foreach (var spawnPropDataRef in _managedSpawnPropDataRef)
                {
                    spawnPropDataRef.ReleaseAsset();
                }
                _managedSpawnPropDataRef.Clear();
            }

            #endregion

            _initializeData.ClearData();

            _rollThemeData = null;
            _sideRoomThemeData = null;

            if (currentRollThemeDataRef != null) currentRollThemeDataRef.ReleaseAsset();
            currentRollThemeDataRef = null;

            if (currentSideRoomThemeDataRef != null) currentSideRoomThemeDataRef.ReleaseAsset();
            currentSideRoomThemeDataRef = null;

            // Restores the default trap config, so a config passed to StartSpawnMap lasts only
            // until the run ends.
            _trapConfig = _trapConfigDefault;

            // Reopens the build gate in case a build was left waiting for its callback.
            _canStartBuild = true;
        }

        /// <summary>
        /// Stores the profile for Update and sets each collected side to the see-through material
        /// when the profile asks for that side, or back to the map clone when it does not. The left
        /// and down sides are decided independently.
        /// </summary>
        private void HandleOnCameraProfileChange(VirtualCameraProfile profile)
        {
            _currentCameraProfile = profile;

            if (_objSeeThroughLeftSide.Count > 0)
            {
                if (profile.sideSeeThrough.seeThroughLeft)
                {
                    foreach (var targetPropParent in _objSeeThroughLeftSide)
                    {
                        ChangeSeeThroughMaterial(targetPropParent.gameObject);
                    }
                }
                else
                {
                    foreach (var targetPropParent in _objSeeThroughLeftSide)
                    {
                        ChangeOldMaterial(targetPropParent.gameObject);
                    }
                }
            }

            if (_objSeeThroughDownSide.Count > 0)
            {
                if (profile.sideSeeThrough.seeThroughDown)
                {
                    foreach (var targetPropParent in _objSeeThroughDownSide)
                    {
                        ChangeSeeThroughMaterial(targetPropParent.gameObject);
                    }
                }
                else
                {
                    foreach (var targetPropParent in _objSeeThroughDownSide)
                    {
                        ChangeOldMaterial(targetPropParent.gameObject);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Releases any held theme references, then copies the roll and side room references of the
        /// first themeDataRefByType entry whose type matches _currentThemeType. With an empty list
        /// or no match, both references stay null.
        /// </summary>
        private void GetThemeDataRef()
        {
            if (currentRollThemeDataRef != null)
            {
                currentRollThemeDataRef.ReleaseAsset();
                currentRollThemeDataRef = null;
            }

            if (currentSideRoomThemeDataRef != null)
            {
                currentSideRoomThemeDataRef.ReleaseAsset();
                currentSideRoomThemeDataRef = null;
            }

            if (themeDataRefByType == null || themeDataRefByType.Count == 0)
            {
                return;
            }

            int index = themeDataRefByType.FindIndex((data) => data.themeType == _currentThemeType);
            if (index != -1)
            {
                var themeDataByType = themeDataRefByType[index];
                currentRollThemeDataRef = themeDataByType.rollThemeDataRef;
                currentSideRoomThemeDataRef = themeDataByType.sideRoomThemeDataRef;
            }
        }

        /// <summary>
        /// Rolls a rule for every layer, then loads the matching assets. A non-empty setRule list
        /// overrides the roll data's set rules and forces set-rule mode; otherwise the roll data's
        /// own list is used only when useSetRule is on. One set rule is chosen for the whole call
        /// and offered to each layer first, with the layer's chance table as fallback. Every load
        /// blocks through WaitForCompletion.
        /// </summary>
        public void RollAllTheme(List<SetRule> setRule)
        {
            // A fresh random source and an emptied theme list per call, so results of earlier
            // rolls never mix into this one.
            _uRandom = URandom.CreateSeeded();
            _currentThemeData.Clear();

            GetThemeDataRef();

            _rollThemeData = null;
            _sideRoomThemeData = null;

            if (_rollThemeData == null)
            {
                // Synchronous load: the caller gets fully loaded theme data on return.
                var handle = currentRollThemeDataRef.LoadAssetAsync();
                handle.WaitForCompletion();
                _rollThemeData = handle.Result;
            }

            if (_sideRoomThemeData == null)
            {
                var handle = currentSideRoomThemeDataRef.LoadAssetAsync();
                handle.WaitForCompletion();
                _sideRoomThemeData = handle.Result;
            }

            // -1 means no set rule applies and every layer rolls from its own chance table.
            var idSetRule = -1;
            var setRuleList = setRule != null && setRule.Count > 0 ? setRule : _rollThemeData.setRule;
            if (_rollThemeData.useSetRule || (setRule != null && setRule.Count > 0))
            {
                // A single set rule is used without rolling; with several, each one with a
                // positive chance goes into a table of indices. Example: chances 0, 2 and 3 put
                // indices 1 and 2 in the table; if every chance is 0 or less the table is empty
                // and idSetRule stays -1.
                if (setRuleList.Count == 1)
                {
                    idSetRule = 0;
                }
                else if (setRuleList.Count > 1)
                {
                    var chanceTable = new ChancefTable<int>();
                    for (int i = 0; i < setRuleList.Count; i++)
                    {
                        if (setRuleList[i].chance <= 0)
                            continue;
                        chanceTable.AddRange(setRuleList[i].chance, i);
                    }

                    if (chanceTable.ranges.Count > 0)
                    {
                        idSetRule = chanceTable.RollWithinMaxRange(_uRandom);
                    }
                }
            }

            // Each layer passes the id GetIDTheme gives its name, which selects the matching list
            // inside the chosen set rule.
            _wallRuleType = RollThemeRule(GetIDTheme("Wall"), _rollThemeData.wallRuleChance, setRuleList, idSetRule);
            _wallDepthRuleType = RollThemeRule(GetIDTheme("WallDepth"), _rollThemeData.wallDepthRuleChance, setRuleList, idSetRule);
            _floorRuleType = RollThemeRule(GetIDTheme("Floor"), _rollThemeData.floorRuleChance, setRuleList, idSetRule);
            _floorObstacleRuleType = RollThemeRule(GetIDTheme("FloorObstacle"), _rollThemeData.floorObstacleRuleChance, setRuleList, idSetRule);
            _decorRuleType = RollThemeRule(GetIDTheme("Decor"), _rollThemeData.decorRuleChance, setRuleList, idSetRule);
            _trapRuleType = RollThemeRule(GetIDTheme("Trap"), _rollThemeData.trapRuleChance, setRuleList, idSetRule);
            _spawnPropRuleType = RollThemeRule(GetIDTheme("SpawnPropData"), _rollThemeData.randomSpawnPropChance, setRuleList, idSetRule);
            _environmentEffectType = RollThemeRule(GetIDTheme("EnvironmentEffect"), _rollThemeData.environmentEffectChance, setRuleList, idSetRule);
            _colorMapType = RollThemeRule(GetIDTheme("ColorTheme"), _rollThemeData.colorRuleChance, setRuleList, idSetRule);

            Debug.Log($"Map v2 roll theme = wall: {_wallRuleType} - wall depth: {_wallDepthRuleType} - floor: {_floorRuleType} - floor obstacle: {_floorObstacleRuleType} - decor: {_decorRuleType} - trap: {_trapRuleType}");

            // Loads follow the layer order; each call appends its entry's note to note and stores
            // its result in the matching field, and the theme variant calls add to
            // _currentThemeData in this order.
            string note = "";
            GetThemeVariantData(GetIDTheme("Wall"), _wallRuleType, _rollThemeData.wallThemeRuleData, ref note);
            GetThemeVariantData(GetIDTheme("WallDepth"), _wallDepthRuleType, _rollThemeData.wallDepthThemeRuleData, ref note);
            GetThemeVariantData(GetIDTheme("Floor"), _floorRuleType, _rollThemeData.floorThemeRuleData, ref note);
            GetThemeVariantData(GetIDTheme("FloorObstacle"), _floorObstacleRuleType, _rollThemeData.floorObstacleThemeRuleData, ref note);
            GetThemeVariantData(GetIDTheme("Trap"), _trapRuleType, _rollThemeData.trapThemeRuleData, ref note);
            GetThemeVariantData(GetIDTheme("Decor"), _decorRuleType, _rollThemeData.decorThemeRuleData, ref note);
            GetThemeSpawnPropData(GetIDTheme("SpawnPropData"), _spawnPropRuleType, _rollThemeData.randomSpawnPropData, ref note);
            GetThemeEnvironmentEffectConfig(GetIDTheme("EnvironmentEffect"), _environmentEffectType, _rollThemeData.environmentEffectData, ref note);
            GetColorThemeConfig(GetIDTheme("ColorTheme"), _colorMapType, _rollThemeData.colorThemeData, ref note);
            Debug.Log($"Map v2 theme : {note}");
        }

        /// <summary>
        /// Maps a layer name to the id used by GetRuleTypeByID and as the middle cache key; an
        /// unknown name gets 1, the wall id.
        /// </summary>
        private int GetIDTheme(string name)
        {
            switch (name)
            {
                case "Wall":
                    return 1;
                case "WallDepth":
                    return 2;
                case "Floor":
                    return 3;
                case "FloorObstacle":
                    return 4;
                case "Trap":
                    return 5;
                case "Decor":
                    return 6;
                case "SpawnPropData":
                    return 7;
                case "EnvironmentEffect":
                    return 8;
                case "ColorTheme":
                    return 9;
            }

            return 1;
        }

        /// <summary>
        /// Picks one entry uniformly from the list of the set rule that matches the layer id, using
        /// UnityEngine.Random.Range with an exclusive upper bound. An empty list returns None,
        /// which lets RollThemeRule fall back to the chance table. Example: a floor list of three
        /// entries returns the rule of entry 0, 1 or 2.
        /// </summary>
        private ThemeRuleType GetRuleTypeByID(int id, SetRule setRule)
        {
            switch (id)
            {
                case 1:
                    if (setRule.wallRuleData.Count > 0)
                    {
                        var index = Random.Range(0, setRule.wallRuleData.Count);
                        return setRule.wallRuleData[index].themeRuleType;
                    }

                    return ThemeRuleType.None;
                case 2:
                    if (setRule.wallDepthRuleData.Count > 0)
                    {
                        var index = Random.Range(0, setRule.wallDepthRuleData.Count);
                        return setRule.wallDepthRuleData[index].themeRuleType;
                    }

                    return ThemeRuleType.None;
                case 3:
                    if (setRule.floorRuleData.Count > 0)
                    {
                        var index = Random.Range(0, setRule.floorRuleData.Count);
                        return setRule.floorRuleData[index].themeRuleType;
                    }

                    return ThemeRuleType.None;
                case 4:
                    if (setRule.floorObstacleRuleData.Count > 0)
                    {
                        var index = Random.Range(0, setRule.floorObstacleRuleData.Count);
                        return setRule.floorObstacleRuleData[index].themeRuleType;
                    }

                    return ThemeRuleType.None;
                case 5:
                    if (setRule.trapRuleData.Count > 0)
                    {
                        var index = Random.Range(0, setRule.trapRuleData.Count);
                        return setRule.trapRuleData[index].themeRuleType;
                    }
                    return ThemeRuleType.None;
                case 6:
                    if (setRule.decorRuleData.Count > 0)
                    {
                        var index = Random.Range(0, setRule.decorRuleData.Count);
                        return setRule.decorRuleData[index].themeRuleType;
                    }
                    return ThemeRuleType.None;
                case 7:
                    if (setRule.randomSpawnPropData.Count > 0)
                    {
                        var index = Random.Range(0, setRule.randomSpawnPropData.Count);
                        return setRule.randomSpawnPropData[index].themeRuleType;
                    }
                    return ThemeRuleType.None;
                case 8:
                    if (setRule.environmentEffectData.Count > 0)
                    {
                        var index = Random.Range(0, setRule.environmentEffectData.Count);
                        return setRule.environmentEffectData[index].themeRuleType;
                    }
                    return ThemeRuleType.None;
                case 9:
                    if (setRule.colorRuleData.Count > 0)
                    {
                        var index = Random.Range(0, setRule.colorRuleData.Count);
                        return setRule.colorRuleData[index].themeRuleType;
                    }
                    return ThemeRuleType.None;
            }

            // Ids outside 1..9 fall back to the wall list.
            if (setRule.wallRuleData.Count > 0)
            {
                var index = Random.Range(0, setRule.wallRuleData.Count);
                return setRule.wallRuleData[index].themeRuleType;
            }

            return ThemeRuleType.None;
        }
        
        /// <summary>
        /// Returns the set rule's choice for this layer when one applies and is not None; otherwise
        /// rolls the layer's chance table with _uRandom, skipping entries with a chance of 0 or
        /// less. With nothing to roll it returns None, which the load methods look up like any rule
        /// before falling back to their Default entry.
        /// </summary>
        private ThemeRuleType RollThemeRule(int number, List<RuleChance> ruleChance, List<SetRule> setRuleList, int idSetRule)
        {
            if (idSetRule != -1 && setRuleList != null && setRuleList.Count > 0)
            {
                var themeRuleType = setRuleList[idSetRule];
                var ruleType = GetRuleTypeByID(number, themeRuleType);
                if (ruleType != ThemeRuleType.None)
                {
                    return ruleType;
                }
            }

            var chanceTable = new ChancefTable<ThemeRuleType>();
            foreach (var rule in ruleChance)
            {
                if (rule.chance <= 0)
                    continue;
                chanceTable.AddRange(rule.chance, rule.ruleType);
            }

            if (chanceTable.ranges.Count > 0)
            {
                return chanceTable.RollWithinMaxRange(_uRandom);
            }

            return ThemeRuleType.None;
        }

        /// <summary>
        /// Loads the spawn-prop data for a rolled rule, caching by theme type, layer id and rule.
        /// Only the first request for a key loads: it inserts a null placeholder, looks for an
        /// entry with the rule, else the Default entry, and blocks on the load. Later requests read
        /// the cache, so a key whose load gave nothing stays null for the rest of the run. A
        /// non-null result becomes _spawnPropData; a null one leaves that field as it was.
        /// </summary>
        private SpawnPropData GetThemeSpawnPropData(int number, ThemeRuleType ruleType, List<RandomSpawnPropData> randomSpawnPropData, ref string note)
        {
            bool spawnDataLoaded = false;
            if (_spawnPropDataHadLoaded.ContainsKey(_currentThemeType))
            {
                if (_spawnPropDataHadLoaded[_currentThemeType].ContainsKey(number))
                {
                    if (!_spawnPropDataHadLoaded[_currentThemeType][number].ContainsKey(ruleType))
                    {
                        _spawnPropDataHadLoaded[_currentThemeType][number].Add(ruleType, null);
                        spawnDataLoaded = true;
                    }
                }
                else
                {
                    var dictRuleType = new Dictionary<ThemeRuleType, SpawnPropData>()
                    {
                        { ruleType, null }
                    };
                    _spawnPropDataHadLoaded[_currentThemeType].Add(number, dictRuleType);
                    spawnDataLoaded = true;
                }
            }
            else
            {
                var dictionary = new Dictionary<int, Dictionary<ThemeRuleType, SpawnPropData>>();
                var dictRuleType = new Dictionary<ThemeRuleType, SpawnPropData>()
                {
                    { ruleType, null }
                };
                dictionary.Add(number, dictRuleType);
                _spawnPropDataHadLoaded.Add(_currentThemeType, dictionary);
                spawnDataLoaded = true;
            }

            // index stays -1 on a cache hit, so a cached result adds no note.
            var index = -1;
            if (spawnDataLoaded)
            {
                index = randomSpawnPropData.FindIndex((data) => data.rule == ruleType);
                if (index != -1)
                {
                    var handle = randomSpawnPropData[index].spawnPropDataRef.LoadAssetAsync();
                    // The reference is recorded before waiting, so HandleOnRunEnd releases it even
                    // if the load yields nothing.
                    if (!_managedSpawnPropDataRef.Contains(randomSpawnPropData[index].spawnPropDataRef))
                    {
                        _managedSpawnPropDataRef.Add(randomSpawnPropData[index].spawnPropDataRef);
                    }
                    handle.WaitForCompletion();
                    if (handle.Result != null)
                    {
                        _spawnPropDataHadLoaded[_currentThemeType][number][ruleType] = handle.Result;
                    }
                }
                else
                {
                    index = randomSpawnPropData.FindIndex((data) => data.rule == ThemeRuleType.Default);
                    if (index != -1)
                    {
                        var handle = randomSpawnPropData[index].spawnPropDataRef.LoadAssetAsync();
                        if (!_managedSpawnPropDataRef.Contains(randomSpawnPropData[index].spawnPropDataRef))
                        {
                            _managedSpawnPropDataRef.Add(randomSpawnPropData[index].spawnPropDataRef);
                        }
                        handle.WaitForCompletion();
                        if (handle.Result != null)
                        {
                            _spawnPropDataHadLoaded[_currentThemeType][number][ruleType] = handle.Result;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            var result1 = _spawnPropDataHadLoaded[_currentThemeType][number][ruleType];
            if (result1 != null)
            {
                if (index >= 0 && index < randomSpawnPropData.Count)
                {
                    note += randomSpawnPropData[index].note + " - ";
                }

                _spawnPropData = result1;
            }

            return result1;
        }

        /// <summary>
        /// Not cached: picks the entry with the rolled rule, else the Default entry, and stores its
        /// effect list in _environmentEffectConfig, or an empty list when the entry's list is null.
        /// With neither entry it returns an empty list and leaves _environmentEffectConfig
        /// unchanged.
        /// </summary>
        private List<EnvironmentEffectConfig> GetThemeEnvironmentEffectConfig(int number, ThemeRuleType ruleType, List<EnvironmentEffectData> environmentEffectConfig, ref string note)
        {
            var index = environmentEffectConfig.FindIndex((data) => data.rule == ruleType);
            if (index == -1)
            {
                index = environmentEffectConfig.FindIndex((data) => data.rule == ThemeRuleType.Default);
                if (index == -1) return new List<EnvironmentEffectConfig>();
            }

            var result = environmentEffectConfig[index].environmentEffectConfig;
            if (result != null)
            {
                if (index >= 0 && index < environmentEffectConfig.Count)
                {
                    note += environmentEffectConfig[index].note + " - ";
                }

                _environmentEffectConfig = result;
            }
            else
            {
                _environmentEffectConfig = new List<EnvironmentEffectConfig>();
            }

            return result;
        }

        /// <summary>
        /// Same lookup as the effect config, storing the entry's UV shift in _currentUVShift; with
        /// neither entry it returns zero and leaves _currentUVShift unchanged.
        /// </summary>
        private Vector2 GetColorThemeConfig(int number, ThemeRuleType ruleType, List<ColorThemeData> colorThemeDataConfig, ref string note)
        {
            var index = colorThemeDataConfig.FindIndex((data) => data.rule == ruleType);
            if (index == -1)
            {
                index = colorThemeDataConfig.FindIndex((data) => data.rule == ThemeRuleType.Default);
                if (index == -1) return Vector2.zero;
            }

            var result = colorThemeDataConfig[index].uvShift;
            if (index >= 0 && index < colorThemeDataConfig.Count)
            {
                note += colorThemeDataConfig[index].note + " - ";
            }

            _currentUVShift = result;
            return result;
        }

        /// <summary>
        /// Theme variant counterpart of GetThemeSpawnPropData, using the same three-level cache and
        /// null placeholders. Every non-null result, cached or newly loaded, is appended to
        /// _currentThemeData, so each layer adds at most one asset per roll.
        /// </summary>
        private ThemeVariantDataSO GetThemeVariantData(int number, ThemeRuleType ruleType, List<ThemeRuleData> themeRuleData, ref string note)
        {
            bool themeDataLoaded = false;
            if (_themeHadLoaded.ContainsKey(_currentThemeType))
            {
                if (_themeHadLoaded[_currentThemeType].ContainsKey(number))
                {
                    if (!_themeHadLoaded[_currentThemeType][number].ContainsKey(ruleType))
                    {
                        _themeHadLoaded[_currentThemeType][number].Add(ruleType, null);
                        themeDataLoaded = true;
                    }
                }
                else
                {
                    var dictRuleType = new Dictionary<ThemeRuleType, ThemeVariantDataSO>()
                    {
                        { ruleType, null }
                    };
                    _themeHadLoaded[_currentThemeType].Add(number, dictRuleType);
                    themeDataLoaded = true;
                }
            }
            else
            {
                var dictionary = new Dictionary<int, Dictionary<ThemeRuleType, ThemeVariantDataSO>>();
                var dictRuleType = new Dictionary<ThemeRuleType, ThemeVariantDataSO>()
                {
                    { ruleType, null }
                };
                dictionary.Add(number, dictRuleType);
                _themeHadLoaded.Add(_currentThemeType, dictionary);
                themeDataLoaded = true;
            }

            var index = -1;
            if (themeDataLoaded)
            {
                // The entry with the exact rolled rule is preferred; the Default entry is only
                // used when none matches, and with neither the method returns null and the
                // placeholder stays null.
                index = themeRuleData.FindIndex((data) => data.rule == ruleType);
                if (index != -1)
                {
                    // A reference already loaded in this run reuses its handle.
                    var handle = _managedThemeVariantSoRef.Contains(themeRuleData[index].themeDataRef)
                        ? themeRuleData[index].themeDataRef.OperationHandle.Convert<ThemeVariantDataSO>()
                        : themeRuleData[index].themeDataRef.LoadAssetAsync();
                    // Each reference is recorded once so HandleOnRunEnd releases it exactly once.
                    if (!_managedThemeVariantSoRef.Contains(themeRuleData[index].themeDataRef))
                    {
                        _managedThemeVariantSoRef.Add(themeRuleData[index].themeDataRef);
                    }
                    handle.WaitForCompletion();
                    if (handle.Result != null)
                    {
                        _themeHadLoaded[_currentThemeType][number][ruleType] = handle.Result;
                    }
                }
                else
                {
                    index = themeRuleData.FindIndex((data) => data.rule == ThemeRuleType.Default);
                    if (index != -1)
                    {
                        // A reference already loaded in this run reuses its handle.
                        var handle = _managedThemeVariantSoRef.Contains(themeRuleData[index].themeDataRef)
                            ? themeRuleData[index].themeDataRef.OperationHandle.Convert<ThemeVariantDataSO>()
                            : themeRuleData[index].themeDataRef.LoadAssetAsync();
                        if (!_managedThemeVariantSoRef.Contains(themeRuleData[index].themeDataRef))
                        {
                            _managedThemeVariantSoRef.Add(themeRuleData[index].themeDataRef);
                        }
                        handle.WaitForCompletion();
                        if (handle.Result != null)
                        {
                            _themeHadLoaded[_currentThemeType][number][ruleType] = handle.Result;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            // On a cache hit this reads the asset loaded earlier in the run; a placeholder left
            // null returns null and adds nothing.
            var result1 = _themeHadLoaded[_currentThemeType][number][ruleType];

            if (result1 != null)
            {
                if (index >= 0 && index < themeRuleData.Count)
                {
                    note += themeRuleData[index].note + " - ";
                }

                _currentThemeData.Add(result1);
            }

            return result1;
        }

        /// <summary>
        /// Entry point for a build. Copies the rolled data into _initializeData, rerolls when
        /// setRule is non-empty (setRule must not be null), clears the old map, and starts
        /// SpawnRoom unless a build is still waiting for its callback. The colour theme's UV shift
        /// is then written to every cloned material.
        /// </summary>
        public void StartSpawnMap(ThemeType themeType, List<SetRule> setRule, TrapConfig trapConfig, int widthRoom, int lenghtRoom, int currentLevel, int tileSize)
        {
            _initializeData.widthRoom = widthRoom;
            _initializeData.lenghtRoom = lenghtRoom;
            _initializeData.currentLevel = currentLevel;
            _initializeData.tileSize = tileSize;
            // Assigns the list instance itself, so later refills of _currentThemeData by
            // RollAllTheme are seen through _initializeData.
            _initializeData.currentThemeData = _currentThemeData;
            _initializeData.spawnPropData = _spawnPropData;
            _initializeData.environmentEffectConfig = _environmentEffectConfig;
            _initializeData.sideRoomThemeData = _sideRoomThemeData;

            // Set before the optional reroll so GetThemeDataRef picks references for the requested
            // type.
            _currentThemeType = themeType;

            if (trapConfig != null)
            {
                _trapConfig = trapConfig;
            }

            // After a reroll the fields are copied again because _spawnPropData,
            // _environmentEffectConfig and _sideRoomThemeData may now be different objects.
            if (setRule.Count > 0)
            {
                RollAllTheme(setRule);
                _initializeData.currentThemeData = _currentThemeData;
                _initializeData.spawnPropData = _spawnPropData;
                _initializeData.environmentEffectConfig = _environmentEffectConfig;
                _initializeData.sideRoomThemeData = _sideRoomThemeData;
            }

            // The map is cleared even when the gate below stops the build.
            ClearMap();

            if (!_canStartBuild)
            {
                return;
            }

            SpawnRoom();

            // Every clone gets the same shift, so props, walls and x-ray props of one map share
            // one UV offset.
            if (_uvShiftMaterialClone != null)
            {
                _uvShiftMaterialClone.SetVector("_UVShift", new Vector4(_currentUVShift.x, _currentUVShift.y));
            }

            if (_seeThroughWallMaterialClone != null)
            {
                _seeThroughWallMaterialClone.SetVector("_UVShift", new Vector4(_currentUVShift.x, _currentUVShift.y));
            }

            if (_mapMaterialClone != null)
            {
                _mapMaterialClone.SetVector("_UVShift", new Vector4(_currentUVShift.x, _currentUVShift.y));
            }
            
            if (_notSeeThroughWallMaterialClone != null)
            {
                _notSeeThroughWallMaterialClone.SetVector("_UVShift", new Vector4(_currentUVShift.x, _currentUVShift.y));
            }
            
            if (_materialXRayPropClone != null)
            {
                _materialXRayPropClone.SetVector("_UVShift", new Vector4(_currentUVShift.x, _currentUVShift.y));
            }
        }

        private void TestSpawn(int widthRoom, int lenghtRoom, int currentLevel, int tileSize)
        {
            if (widthRoom == 0 || lenghtRoom == 0 || tileSize == 0)
            {
                widthRoom = 10;
                lenghtRoom = 10;
                tileSize = 4;
            }

            StartSpawnMap(_currentThemeType, new List<SetRule>(), null, widthRoom, lenghtRoom, currentLevel, tileSize);
        }

        /// <summary>
        /// Returns the configured selector for the level or, when no trap config is set, a selector
        /// for every level (0 to int.MaxValue) with one spike entry of 1 to 5 traps and one trap
        /// type.
        /// </summary>
        TrapConfigDataSelector GetTrapConfigData(int level)
        {
            if (_trapConfig != null)
            {
                return _trapConfig.GetTrapConfigByLevel(level);
            }

            var trapConfigData = new TrapConfigDataSelector()
            {
                minLevel = 0,
                maxLevel = int.MaxValue,
                numberTrapData = new List<GeneratorNode.NumberTrapData>()
                {
                    new GeneratorNode.NumberTrapData()
                    {
                        trapType = TrapType.Spike,
                        minMaxNumber = new Vector2Int(1, 5),
                    }
                },
                numberTrapType = 1,
            };

            return trapConfigData;
        }

        /// <summary>
        /// Starts the graph part of a build: initialises the layout node with the room data and
        /// trap selector, then builds. Everything inside the BuildData callback runs when the graph
        /// finishes and spawns the main room, then every side room, before raising OnSpawnPropDone.
        /// </summary>
        private void SpawnRoom()
        {
            // Side room parents from an earlier build are forgotten here; StartSpawnMap has
            // already run ClearMap before this.
            _sideRoomObject.Clear();
            _canStartBuild = false;

            var startTime = Time.realtimeSinceStartup;

            var allNode = mapGenerator.nodes;

            var node = allNode.Find((node) => node is GeneratorNode.GenerateRoomLayout);
            if (node != null)
            {
                // The trap selector is chosen for the level stored by StartSpawnMap; its trap
                // counts and type count go to the layout node with the room data.
                _trapConfigDataSelector = GetTrapConfigData(_initializeData.currentLevel);
                (node as GeneratorNode.GenerateRoomLayout).InitializeData(_initializeData, _trapConfigDataSelector.numberTrapData,
                    _trapConfigDataSelector.numberTrapType);
                (node as GeneratorNode.GenerateRoomLayout).BuildData(() =>
                {
                    var finalNode = allNode.Find((node) => node is GeneratorNode.FinalizeDataNode);
                    // Without a finalize node the callback returns at once: no props are spawned
                    // and OnSpawnPropDone is not raised.
                    if (finalNode is GeneratorNode.FinalizeDataNode finalGraph == false) return;

                    _finalizeData = finalGraph.FinalizeData as MainRoomFinalizeData;
                    var note = _finalizeData.RoomNote != string.Empty && _finalizeData.RoomNote != "" ? _finalizeData.RoomNote : "";
                    // The main room gets its own parent at the map origin, named after the room
                    // note, and is spawned before the side rooms.
                    var mainRoomSideParent = new GameObject($"Main Room - {note}").transform;
                    mainRoomSideParent.SetParent(transform);
                    mainRoomSideParent.transform.localPosition = Vector3.zero;
                    SpawnProp(finalGraph.FinalizeData, mainRoomSideParent);

                    // Side rooms are built in the order RoomSideData lists them.
                    if (_finalizeData.RoomSideData.Count > 0)
                    {
                        var previousSide = Side.None;
                        var count = 0;
                        // count numbers the rooms per side and restarts whenever the side changes,
                        // so consecutive rooms of one side get 1, 2, 3; the resulting name is also
                        // what finds an existing parent below.
                        foreach (var sideData in _finalizeData.RoomSideData)
                        {
                            if (previousSide != sideData.side)
                            {
                                previousSide = sideData.side;
                                count = 0;
                            }

                            count++;

                            var rootName = "";
                            if (sideData.finalizeData is SideRoomFinalizeData sideRoomData)
                            {
                                rootName = sideRoomData.RoomSideThemeGraph.name;
                            }

                            var name = $"Room {sideData.side} {count} - StartPos ({sideData.startPos}) - Size ({sideData.finalizeData.WidthRoom}, {sideData.finalizeData.LenghtRoom}) - {rootName}";

                            Transform roomSideParent = null;
                            // Reuses a child of the map with exactly this name; a new parent is
                            // only created and positioned when none exists.
                            if (transform.childCount > 0)
                            {
                                for (int i = 0; i < transform.childCount; i++)
                                {
                                    var child = transform.GetChild(i);
                                    if (child.name == name)
                                    {
                                        roomSideParent = child;
                                        break;
                                    }
                                }
                            }

                            if (roomSideParent == null)
                            {
                                roomSideParent = new GameObject(name).transform;
                                roomSideParent.SetParent(transform);
                                // startPos is mapped with its y and z swapped, shifted back by the
                                // addition size, scaled by tile size, then moved 1.5 units by
                                // side. Example: startPos (12, 3, 0), addition size 2, tile size 4
                                // and side Right give (12, 0, 3) - (2, 0, 2) = (10, 0, 1), times 4
                                // = (40, 0, 4), plus (-1.5, 0, 0) = (38.5, 0, 4).
                                var pos = ((new Vector3(sideData.startPos.x, sideData.startPos.z,
                                                       sideData.startPos.y) - new Vector3(_finalizeData.AdditionSize, 0, _finalizeData.AdditionSize)) *
                                           _finalizeData.TileSize);
                                roomSideParent.localPosition = pos + GetRoomSideOffsetPosition(sideData.side);
                            }

                            // Props are placed in the parent's unrotated local frame; the side
                            // rotation is applied afterwards and turns the whole room at once.
                            SpawnProp(sideData.finalizeData, roomSideParent);
                            roomSideParent.localRotation = Quaternion.Euler(GetRoomSideRotation(sideData.side));
                            _sideRoomObject.Add(roomSideParent.gameObject);
                        }
                    }

                    // The post-build steps run inside this invoke, before the gate reopens, so a
                    // StartSpawnMap call from an OnSpawnPropDone handler would be refused.
                    OnSpawnPropDone?.Invoke();
                    _canStartBuild = true;
                });
            }
        }

        /// <summary>
        /// Instantiates every prop and decor entry of one finalize data, cell by cell and height by
        /// height, under parentFinal, and files each spawned prop into the obstacle, trap and light
        /// lists. Props with the same data name share one grouping child, and decor is first
        /// grouped by decor type. Additional prefabs are spawned either as sibling GameObjects or
        /// as ECS entities. Ends by collecting the see-through groups of a main room.
        /// </summary>
        private void SpawnProp(FinalizeData finalizeData, Transform roomSideParentTransform = null)
        {
            // A separate random source per call drives the prefab rolls; transform and rotation
            // picks use UnityEngine.Random.
            var uRandom = URandom.CreateSeeded();
            Transform parentFinal = roomSideParentTransform == null ? transform : roomSideParentTransform;
            var type = "";
            if (finalizeData is SideRoomFinalizeData sideRootFinalizeData)
            {
                type = sideRootFinalizeData.RoomSideThemeGraph.name;
            }

            var roomSideParentName = $"Room theme: {type} - ({finalizeData.WidthRoom}, {finalizeData.LenghtRoom})";
            // Without a given parent, props go directly under the map transform and this named
            // object only sits beside them.
            if (roomSideParentTransform == null)
            {
                GameObject roomSideParent = new GameObject(roomSideParentName);
                roomSideParent.transform.SetParent(transform);
            }

            // WidthMap and LenghtMap from the finalize data bound the cell loops; CellData must be
            // at least that size.
            var widthMap = finalizeData.WidthMap;
            var lenghtMap = finalizeData.LenghtMap;
            Vector3Int additionSize = new Vector3Int(finalizeData.AdditionSize, 0, finalizeData.AdditionSize);
            var tileScale = _initializeData.tileSize;

            // roomOffset and mapOffset combine so that worldPos.x = (i - additionSize) * tile -
            // width * tile / 2, and likewise for z: the cell's position after
            // HandleOnSpawnPropDone recentres the map. Example: width 10, addition size 2, tile
            // size 4 and i = 3 give 1 * 4 - 20 = -16.
            var roomOffset = new Vector3(-_initializeData.widthRoom, 0, -_initializeData.lenghtRoom) * _initializeData.tileSize / 2;
            var mapOffset = new Vector3(_initializeData.widthRoom - _initializeData.additionSize, 0, _initializeData.lenghtRoom - _initializeData.additionSize) * tileScale;

            for (int i = 0; i < widthMap; i++)
            {
                for (int j = 0; j < lenghtMap; j++)
                {
                    var cell = finalizeData.CellData[i, j];
                    if (cell.PropDataByHeight != null && cell.PropDataByHeight.Count > 0)
                    {
                        foreach (var item in cell.PropDataByHeight)
                        {
                            // Local offset of the cell inside its room parent, with the height key
                            // as y. Example: cell (3, 5) at height 1, addition size 2 and tile
                            // size 4 give (1, 1, 3) * 4 = (4, 4, 12).
                            var offset = (new Vector3Int(i, item.Key, j) - additionSize) * finalizeData.TileSize;
                            var worldPos = (new Vector3(i, 0, j) + new Vector3(-_initializeData.widthRoom, 0, -_initializeData.lenghtRoom)) * tileScale + roomOffset + mapOffset;
                            if (item.Value.propData != null && item.Value.propData.Count > 0)
                            {
                                foreach (var propData in item.Value.propData)
                                {
                                    var pData = propData;
                                    var offsetPosition = pData.offsetTransform.offsetPosition;
                                    var offsetRotation = pData.offsetTransform.offsetRotation;
                                    var side = pData.offsetTransform.side;

                                    // A random transform entry replaces position, rotation and
                                    // side together; random rotation instead draws each axis
                                    // between the x (min) and y (max) components of
                                    // randomRotateData and clears the side, so no side shift or
                                    // side turn is added.
                                    if (pData.useRandomTransform)
                                    {
                                        var index = Random.Range(0, pData.randomTransform.Count);
                                        offsetPosition = pData.randomTransform[index].offsetPosition;
                                        offsetRotation = pData.randomTransform[index].offsetRotation;
                                        side = pData.randomTransform[index].side;
                                    }
                                    else if (pData.UseRandomRotate)
                                    {
                                        side = Side.None;

                                        var minXModify = pData.randomRotateData.x.x;
                                        var minYModify = pData.randomRotateData.y.x;
                                        var minZModify = pData.randomRotateData.z.x;

                                        var maxXModify = pData.randomRotateData.x.y;
                                        var maxYModify = pData.randomRotateData.y.y;
                                        var maxZModify = pData.randomRotateData.z.y;

                                        var minModify = new Vector3(minXModify, minYModify, minZModify);
                                        var maxModify = new Vector3(maxXModify, maxYModify, maxZModify);

                                        offsetRotation = new Vector3(
                                            Random.Range(minModify.x, maxModify.x),
                                            Random.Range(minModify.y, maxModify.y),
                                            Random.Range(minModify.z, maxModify.z)
                                        );
                                    }

                                    // The side shift moves the pivot by the prop's footprint in
                                    // tiles. Example: size (2, 3), side Left and tile size 4 give
                                    // (3, 0, 3) * 4 = (12, 0, 12), plus the entry's own offset.
                                    var posOffset = GetPositionBySide(side, pData.size) * finalizeData.TileSize + offsetPosition;
                                    var offsetWorldPos = offset + posOffset;
                                    // The side turn is applied to the prop first and the offset
                                    // rotation on top of it.
                                    var offsetRot = Quaternion.Euler(offsetRotation) * Quaternion.Euler(GetRotationBySide(side));
                                    // spawningPos is the map-space position used for entities and
                                    // obstacle records, while offsetWorldPos is the local position
                                    // inside the parent.
                                    var spawningPos = worldPos + posOffset;

                                    // Prefabs without an asset are skipped; if none remain,
                                    // nothing is instantiated but the grouping parent below is
                                    // still created.
                                    ChancefTable<PropPrefab> table = new ChancefTable<PropPrefab>();
                                    foreach (var prefab in pData.propPrefab)
                                    {
                                        if (prefab.prefab == null)
                                            continue;

                                        table.AddRange(prefab.chance, prefab);
                                    }

                                    Transform parent = null;
                                    // Looks for an existing group named after the prop data among
                                    // the direct children of parentFinal, so every prop of the
                                    // same data in one room ends up in one group.
                                    if (parentFinal.childCount > 0)
                                    {
                                        for (int l = 0; l < parentFinal.childCount; l++)
                                        {
                                            var child = parentFinal.GetChild(l);
                                            if (child.name == pData.name)
                                            {
                                                parent = child;
                                                break;
                                            }
                                        }
                                    }

                                    if (parent == null)
                                    {
                                        parent = new GameObject(pData.name).transform;
                                        parent.SetParent(parentFinal);
                                        parent.localPosition = Vector3.zero;
                                    }

                                    if (table.ranges.Count != 0)
                                    {
                                        var prefab = table.RollWithinMaxRange(uRandom);
                                        var propGameObj = Instantiate(prefab.prefab, parent);
                                        propGameObj.transform.localPosition = offsetWorldPos;
                                        propGameObj.transform.localRotation = offsetRot;

                                        var currentName = propGameObj.transform.name;
                                        // The name records the cell, height, data name, side and
                                        // source prefab, which keeps spawned objects traceable in
                                        // the hierarchy.
                                        propGameObj.transform.name = $"Cell({i},{j},{item.Key}) - {pData.name} - World Position {worldPos} - {side} - {currentName}";

                                        // Swaps source materials for this map's clones so later
                                        // shader property writes reach this prop.
                                        ChangeMaterial(propGameObj);

                                        if (pData.additionPrefab != null && pData.additionPrefab.Count > 0)
                                        {
                                            foreach (var additionChild in pData.additionPrefab)
                                            {
                                                var addChildPrefab = additionChild.prefab;

                                                // Entity additions are positioned from spawningPos
                                                // and never exist as GameObjects; they are stored in
                                                // _propEntities so ClearMap can destroy them.
                                                if (additionChild.instantiateEntity)
                                                {
                                                    var addChildPos = spawningPos + additionChild.offsetPosition;
                                                    var addChildRot = offsetRot * Quaternion.Euler(additionChild.offsetRotation);

                                                    var entity = ConvertPropToEntity(addChildPrefab, addChildPos, addChildRot);
                                                    if (_entityManager.Exists(entity) && entity != Entity.Null)
                                                    {
                                                        _propEntities.Add(new PropEntitiesData() { entity = entity, propData = pData, propObject = addChildPrefab, worldPosition = spawningPos });
                                                    }
                                                }
                                                else
                                                {
                                                    // GameObject additions are siblings of the prop in
                                                    // the same group, offset from the prop's local
                                                    // position.
                                                    var addChildGameObj = Instantiate(addChildPrefab, parent);
                                                    addChildGameObj.transform.localPosition = offsetWorldPos + additionChild.offsetPosition;
                                                    addChildGameObj.transform.localRotation = offsetRot * Quaternion.Euler(additionChild.offsetRotation);
                                                    var parentName = propGameObj.transform.name;
                                                    addChildGameObj.transform.name = $"Cell({i},{j},{item.Key}) - {pData.name} - Addition Object - World Position {spawningPos} - {parentName}";

                                                    ChangeMaterial(addChildGameObj);
                                                }
                                            }
                                        }

                                        // Only an elevator prop on an elevator floor is handed to
                                        // the stage controller.
                                        if (pData.propID == PropID.Elevator && pData.floorType == FloorType.ElevatorFloor)
                                        {
                                            SetElevator(propGameObj);
                                        }

                                        // position is the instantiated object's world position;
                                        // spawningPos is kept as worldPosition for
                                        // ConfigPropObstacle.
                                        PropSpawnedData propSpawnedData = new PropSpawnedData()
                                        {
                                            cellPosition = new Vector2Int(i, j),
                                            worldPosition = spawningPos,
                                            propObj = propGameObj,
                                            propData = pData,
                                            position = propGameObj != null ? propGameObj.transform.position : spawningPos + offsetWorldPos,
                                            side = side,
                                            rotation = offsetRot,
                                        };

                                        if (pData.isObstacle)
                                        {
                                            _propsObstacle.Add(propSpawnedData);
                                        }

                                        if (pData.IsTrap)
                                        {
                                            _trapProp.Add(propSpawnedData);
                                        }

                                        // Light holders are split by room so main and side rooms
                                        // can use different importance chances.
                                        if (prefab.haveLight)
                                        {
                                            if (finalizeData.IsMainRoom)
                                            {
                                                _lightPropMainRoom.Add(propSpawnedData);
                                            }
                                            else
                                            {
                                                _lightPropSideRoom.Add(propSpawnedData);
                                            }
                                        }
                                    }
                                }
                            }

                            // Decor entries follow the same placement steps as props; the
                            // differences are the extra decor-type grouping, shadows turned off
                            // for side room additions, no trap list, the local position
                            // offsetWorldPos stored in position, and plant decor treated as a
                            // light holder even without a light flag.
                            if (item.Value.decorData != null && item.Value.decorData.Count > 0)
                            {
                                foreach (var decorData in item.Value.decorData)
                                {
                                    var pData = decorData;
                                    var offsetPosition = pData.offsetTransform.offsetPosition;
                                    var offsetRotation = pData.offsetTransform.offsetRotation;
                                    var side = pData.offsetTransform.side;

                                    if (pData.useRandomTransform)
                                    {
                                        var index = Random.Range(0, pData.randomTransform.Count);
                                        offsetPosition = pData.randomTransform[index].offsetPosition;
                                        offsetRotation = pData.randomTransform[index].offsetRotation;
                                        side = pData.randomTransform[index].side;
                                    }
                                    else if (pData.UseRandomRotate)
                                    {
                                        side = Side.None;

                                        var minXModify = pData.randomRotateData.x.x;
                                        var minYModify = pData.randomRotateData.y.x;
                                        var minZModify = pData.randomRotateData.z.x;

                                        var maxXModify = pData.randomRotateData.x.y;
                                        var maxYModify = pData.randomRotateData.y.y;
                                        var maxZModify = pData.randomRotateData.z.y;

                                        var minModify = new Vector3(minXModify, minYModify, minZModify);
                                        var maxModify = new Vector3(maxXModify, maxYModify, maxZModify);

                                        offsetRotation = new Vector3(
                                            Random.Range(minModify.x, maxModify.x),
                                            Random.Range(minModify.y, maxModify.y),
                                            Random.Range(minModify.z, maxModify.z)
                                        );
                                    }

                                    var posOffset = GetPositionBySide(side, pData.size) * finalizeData.TileSize + offsetPosition;
                                    var offsetWorldPos = offset + posOffset;
                                    var offsetRot = Quaternion.Euler(offsetRotation) * Quaternion.Euler(GetRotationBySide(side));
                                    var spawningPos = worldPos + posOffset;

                                    ChancefTable<PropPrefab> table = new ChancefTable<PropPrefab>();
                                    foreach (var prefab in pData.propPrefab)
                                    {
                                        if (prefab.prefab == null)
                                            continue;

                                        table.AddRange(prefab.chance, prefab);
                                    }
                                    
                                    Transform parent = null;
                                    // Decor props are grouped twice, first under "Decor <type>"
                                    // and then by data name inside it; other entries in this list
                                    // are grouped by name directly under parentFinal.
                                    if (pData.propID == PropID.Decor)
                                    {
                                        var decorParentName = $"Decor {pData.decorData.decorType}";
                                        if (parentFinal.childCount > 0)
                                        {
                                            for (int l = 0; l < parentFinal.childCount; l++)
                                            {
                                                var child = parentFinal.GetChild(l);
                                                if (child.name == decorParentName)
                                                {
                                                    parent = child;
                                                    break;
                                                }
                                            }
                                        }
                                        
                                        if (parent == null)
                                        {
                                            parent = new GameObject(decorParentName).transform;
                                            parent.SetParent(parentFinal);
                                            parent.localPosition = Vector3.zero;
                                        }
                                    }

                                    Transform parentData = null;
                                    Transform parentDefault = parent == null ? parentFinal : parent;
                                    if (parentDefault.childCount > 0)
                                    {
                                        for (int l = 0; l < parentDefault.childCount; l++)
                                        {
                                            var child = parentDefault.GetChild(l);
                                            if (child.name == pData.name)
                                            {
                                                parentData = child;
                                                break;
                                            }
                                        }
                                    }

                                    if (parentData == null)
                                    {
                                        parentData = new GameObject(pData.name).transform;
                                        parentData.SetParent(parent == null ? parentFinal : parent);
                                        parentData.localPosition = Vector3.zero;
                                    }

                                    if (table.ranges.Count != 0)
                                    {
                                        var prefab = table.RollWithinMaxRange(uRandom);
                                        var propGameObj = Instantiate(prefab.prefab, parentData);
                                        propGameObj.transform.localPosition = offsetWorldPos;
                                        propGameObj.transform.localRotation = offsetRot;

                                        var currentName = propGameObj.transform.name;
                                        propGameObj.transform.name = $"Cell({i},{j},{item.Key}) - {pData.name} - World Position {worldPos} - {side} - {currentName}";

                                        ChangeMaterial(propGameObj);

                                        if (pData.additionPrefab != null && pData.additionPrefab.Count > 0)
                                        {
                                            foreach (var additionChild in pData.additionPrefab)
                                            {
                                                var addChildPrefab = additionChild.prefab;

                                                if (additionChild.instantiateEntity)
                                                {
                                                    var addChildPos = spawningPos + additionChild.offsetPosition;
                                                    var addChildRot = offsetRot * Quaternion.Euler(additionChild.offsetRotation);

                                                    var entity = ConvertPropToEntity(addChildPrefab, addChildPos, addChildRot);
                                                    if (_entityManager.Exists(entity) && entity != Entity.Null)
                                                    {
                                                        _propEntities.Add(new PropEntitiesData()
                                                        {
                                                            entity = entity, propData = pData, propObject = addChildPrefab, worldPosition = spawningPos
                                                        });
                                                    }
                                                }
                                                else
                                                {
                                                    var addChildGameObj = Instantiate(addChildPrefab, parentData);
                                                    addChildGameObj.transform.localPosition = offsetWorldPos + additionChild.offsetPosition;
                                                    addChildGameObj.transform.localRotation = offsetRot * Quaternion.Euler(additionChild.offsetRotation);
                                                    var parentName = propGameObj.transform.name;
                                                    addChildGameObj.transform.name =
                                                        $"Cell({i},{j},{item.Key}) - {pData.name} - Addition Object - World Position {spawningPos} - {parentName}";

                                                    ChangeMaterial(addChildGameObj);

                                                    // Side room decor additions cast no shadows.
                                                    if (!finalizeData.IsMainRoom)
                                                    {
                                                        var meshes = addChildGameObj.GetComponentsInChildren<MeshRenderer>();
                                                        if (meshes.Length > 0)
                                                        {
                                                            foreach (var mesh in meshes)
                                                            {
                                                                mesh.shadowCastingMode = ShadowCastingMode.Off;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        PropSpawnedData propSpawnedData = new PropSpawnedData()
                                        {
                                            cellPosition = new Vector2Int(i, j),
                                            worldPosition = spawningPos,
                                            propObj = propGameObj,
                                            propData = pData,
                                            position = offsetWorldPos,
                                            side = side,
                                            rotation = offsetRot,
                                        };

                                        if (pData.isObstacle)
                                        {
                                            _propsObstacle.Add(propSpawnedData);
                                        }

                                        if ((pData.propID == PropID.Decor && pData.decorData.decorType == DecorType.Plant) || prefab.haveLight)
                                        {
                                            if (finalizeData.IsMainRoom)
                                            {
                                                _lightPropMainRoom.Add(propSpawnedData);
                                            }
                                            else
                                            {
                                                _lightPropSideRoom.Add(propSpawnedData);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Collects see-through groups only for the main room; side rooms are passed in and
            // ignored there.
            CheckSeeThroughSide(finalizeData, roomSideParentTransform);
        }

        /// <summary>
        /// Clears the map transform's children through ClearChildren, destroys every entity this
        /// class created, empties all per-map lists, resets the vector field's props and the enemy
        /// avoid list, clears light effects and releases the side theme graphs of the last build.
        /// Runs before each build and at run end.
        /// </summary>
        public void ClearMap()
        {
            _objSeeThroughLeftSide.Clear();
            _objSeeThroughDownSide.Clear();

            transform.ClearChildren(true);
            _propsObstacle.Clear();
            _trapProp.Clear();
            _sideRoomObject.Clear();
            // listCellObstacle is the floor obstacle list of the current finalize data, so this
            // empties that list in place; with no finalize data it clears a new empty list.
            listCellObstacle.Clear();
            _particleSystemTurnOffWhenSeeThrough.Clear();

            // The entity list itself is not emptied here; GenerateCollider replaces it with a new
            // one on the next build.
            if (_colliderOutSideEntity != null && _colliderOutSideEntity.Count > 0)
            {
                foreach (var entity in _colliderOutSideEntity)
                {
                    if (_entityManager.Exists(entity))
                    {
                        _entityManager.DestroyEntity(entity);
                    }
                }
            }

            if (_autoSpawnManager != null)
            {
                _autoSpawnManager.PositionAvoidSpawnEnemy.Clear();
            }

            if (_propEntities.Count > 0)
            {
                for (int i = 0; i < _propEntities.Count; i++)
                {
                    if (_entityManager.Exists(_propEntities[i].entity))
                    {
                        _entityManager.DestroyEntity(_propEntities[i].entity);
                    }
                }

                _propEntities.Clear();
            }

            if (_vectorFieldSystem != null)
            {
                _vectorFieldSystem.RemoveProps(0);
            }

            if (_lightPropMainRoom.Count > 0)
            {
                _lightPropMainRoom.Clear();
            }

            if (_lightPropSideRoom.Count > 0)
            {
                _lightPropSideRoom.Clear();
            }

            if (_positionCollider.Count > 0)
            {
                _positionCollider.Clear();
            }

            if (_lightEffectManager != null)
            {
                _lightEffectManager.ClearAllLights();
            }

            _colliderOutSide.Clear();

            // Releases the side theme graph references the build recorded, then drops the finalize
            // data so FinalizeData and listCellObstacle read as empty.
            if (_finalizeData != null)
            {
                if (_finalizeData.ManagedSideThemeGraphRef != null && _finalizeData.ManagedSideThemeGraphRef.Count > 0)
                {
                    foreach (var sideThemeGraph in _finalizeData.ManagedSideThemeGraphRef)
                    {
                        sideThemeGraph.Key.ReleaseAsset();
                    }
                    _finalizeData.ManagedSideThemeGraphRef.Clear();
                }

                _finalizeData = null;
            }
        }

        /// <summary>
        /// Converts a prefab through the entity provider and writes its translation, rotation and a
        /// LocalToWorld matrix built from the same rotation and position, so the entity is placed
        /// at once. Returns Entity.Null when conversion does not give a live entity, which callers
        /// check before recording it.
        /// </summary>
        private Entity ConvertPropToEntity(GameObject prefab, Vector3 worldPosition, Quaternion rotation)
        {
            var entity = _entityPropProvider.ConvertEntity(prefab);
            if (_entityManager.Exists(entity) && entity != Entity.Null)
            {
                _entityManager.SetComponentData(entity, new Translation { Value = worldPosition });
                var tr = rotation;
                _entityManager.SetComponentData(entity, new Rotation { Value = tr });
                _entityManager.SetComponentData(entity, new LocalToWorld
                {
                    Value = new float4x4(new float3x3(tr), worldPosition)
                });
                return entity;
            }

            return Entity.Null;
        }

        private Entity SpawnEntity(GameObject prefab, Vector3 worldPosition, Quaternion rotation)
        {
            var entity = _entityPropProvider.ConvertEntity(prefab);
            var instance = _entityManager.Instantiate(entity);
            _entityManager.SetComponentData(instance, new Translation { Value = worldPosition });
            var rot = rotation;
            _entityManager.SetComponentData(instance, new Rotation { Value = rot });
            _entityManager.SetComponentData(instance, new LocalToWorld
            {
                Value = new float4x4(new float3x3(rot), worldPosition)
            });
            return instance;
        }

        /// <summary>
        /// For a main room with see-through names configured and the feature on, records each
        /// direct child of the room parent whose name is in either list; a child can land in both.
        /// Creates the see-through clone here if Initialize did not.
        /// </summary>
        private void CheckSeeThroughSide(FinalizeData finalizeData, Transform roomSideParentTransform)
        {
            if (finalizeData.IsMainRoom)
            {
                if (objSeeThroughLeftSideName.Count > 0 || objSeeThroughDownSideName.Count > 0)
                {
                    if (useSeeThroughWallMaterial && roomSideParentTransform.childCount > 0)
                    {
                        if (_seeThroughWallMaterialClone == null)
                        {
                            _seeThroughWallMaterialClone = Instantiate(seeThroughWallMaterial);
                        }

                        for (int i = 0; i < roomSideParentTransform.childCount; i++)
                        {
                            var child = roomSideParentTransform.GetChild(i);
                            if (objSeeThroughLeftSideName.Contains(child.name))
                            {
                                _objSeeThroughLeftSide.Add(child);
                            }

                            if (objSeeThroughDownSideName.Contains(child.name))
                            {
                                _objSeeThroughDownSide.Add(child);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On every mesh under the object, replaces any slot whose material name contains the map
        /// or see-through material name, source or clone, with the see-through material, clone or
        /// source according to the clone flag. Needs both source materials, their clones and the
        /// not-see-through material to be set.
        /// </summary>
        private void ChangeSeeThroughMaterial(GameObject gameObject)
        {
            var meshes = gameObject.GetComponentsInChildren<MeshRenderer>();
            foreach (var mesh in meshes)
            {
                var arrMaterials = mesh.sharedMaterials;
                for (int i = 0; i < arrMaterials.Length; i++)
                {
                    if (arrMaterials[i].name.Contains(_mapMaterialClone.name) ||
                        arrMaterials[i].name.Contains(mapMaterial.name) ||
                        arrMaterials[i].name.Contains(_seeThroughWallMaterialClone.name) || 
                        arrMaterials[i].name.Contains(seeThroughWallMaterial.name))
                    {
                        // A not-see-through material's name can also contain one of the names
                        // above; this check keeps those slots unchanged.
                        if (!arrMaterials[i].name.Contains(mapMaterialNotSeeThrough.name))
                        {
                            arrMaterials[i] = cloneSeeThroughWallMaterial ? _seeThroughWallMaterialClone : seeThroughWallMaterial;
                        }
                    }
                }

                // The edited copy of sharedMaterials is written back through materials, which
                // applies to this renderer only.
                mesh.materials = arrMaterials;
            }
        }

        /// <summary>
        /// Reverts a side by putting the map clone into every slot of every mesh, whatever each
        /// slot held before; nothing happens without a map clone.
        /// </summary>
        private void ChangeOldMaterial(GameObject gameObject)
        {
            if (_mapMaterialClone != null)
            {
                var meshes = gameObject.GetComponentsInChildren<MeshRenderer>();
                foreach (var mesh in meshes)
                {
                    var arrMaterials = mesh.sharedMaterials;
                    for (int i = 0; i < arrMaterials.Length; i++)
                    {
                        arrMaterials[i] = _mapMaterialClone;
                    }

                    mesh.materials = arrMaterials;
                }
            }
        }

        /// <summary>
        /// Maps each source material on the object's meshes to its clone by reference: UV shift
        /// source to its clone, map or see-through material to the map clone, not-see-through
        /// source or clone to its clone, x-ray source to its clone. The first matching rule wins
        /// and other materials are left as they are.
        /// </summary>
        private void ChangeMaterial(GameObject gameObject)
        {
            if (_mapMaterialClone != null || _uvShiftMaterialClone != null)
            {
                var meshes = gameObject.GetComponentsInChildren<MeshRenderer>();
                foreach (var mesh in meshes)
                {
                    var arrMaterials = mesh.sharedMaterials;
                    for (int i = 0; i < arrMaterials.Length; i++)
                    {
                        if (arrMaterials[i] == uvShiftMaterial && _uvShiftMaterialClone != null)
                        {
                            arrMaterials[i] = _uvShiftMaterialClone;
                        }
                        else if (arrMaterials[i] == mapMaterial || (_seeThroughWallMaterialClone != null && (arrMaterials[i] == _seeThroughWallMaterialClone || arrMaterials[i] == seeThroughWallMaterial)))
                        {
                            arrMaterials[i] = _mapMaterialClone;
                        }
                        else if (mapMaterialNotSeeThrough != null && arrMaterials[i] == mapMaterialNotSeeThrough ||
                                 _notSeeThroughWallMaterialClone != null && arrMaterials[i] == _notSeeThroughWallMaterialClone)
                        {
                            arrMaterials[i] = _notSeeThroughWallMaterialClone;
                        }
                        else if (materialXRayProp != null && arrMaterials[i] == materialXRayProp && _materialXRayPropClone != null)
                        {
                            arrMaterials[i] = _materialXRayPropClone;
                        }
                    }

                    mesh.materials = arrMaterials;
                }
            }
        }

        /// <summary>
        /// Yaw for a prop facing each side: Right 90, Left 180, Down 270, Up and None 0 degrees.
        /// </summary>
        private Vector3 GetRotationBySide(Side side)
        {
            switch (side)
            {
                case Side.Right: return new Vector3(0, 90, 0);
                case Side.Left: return new Vector3(0, 180, 0);
                case Side.Down: return new Vector3(0, 270, 0);
                case Side.Up: return Vector3.zero;
                default: return Vector3.zero;
            }
        }

        /// <summary>
        /// Pivot shift in tiles paired with the yaw above: Right moves size.y along z, Left size.y
        /// along both x and z, Down size.x along x, Up and None not at all.
        /// </summary>
        private Vector3 GetPositionBySide(Side side, Vector3Int size)
        {
            switch (side)
            {
                case Side.Right: return Vector3.forward * size.y;
                case Side.Left: return (Vector3.forward + Vector3.right) * size.y;
                case Side.Down: return Vector3.right * size.x;
                case Side.Up: return Vector3.zero;
                default: return Vector3.zero;
            }
        }

        /// <summary>
        /// Footprint of a prop after its side turn: Right and Left swap x and z, the other sides
        /// keep the size. Example: (1, 3, 2) on Right becomes (2, 3, 1).
        /// </summary>
        public Vector3 GetSizeBySide(Side side, Vector3 size)
        {
            switch (side)
            {
                case Side.Right: return new Vector3(size.z, size.y, size.x);
                case Side.Left: return new Vector3(size.z, size.y, size.x);
                case Side.Down: return size;
                case Side.Up: return size;
                default: return size;
            }
        }

        /// <summary>
        /// Yaw for a whole side room parent: Right -90, Left 90, Down 180, Up and None 0 degrees.
        /// </summary>
        private Vector3 GetRoomSideRotation(Side side)
        {
            var rotation = Vector3.zero;
            switch (side)
            {
                case Side.Right: rotation = new Vector3(0, -90, 0); break;
                case Side.Left: rotation = new Vector3(0, 90, 0); break;
                case Side.Down: rotation = new Vector3(0, 180, 0); break;
            }

            return rotation;
        }

        /// <summary>
        /// Shift of 1.5 units per side room: Right toward -x, Left +x, Down -z, Up +z, None no
        /// shift.
        /// </summary>
        private Vector3 GetRoomSideOffsetPosition(Side side)
        {
            var position = Vector3.zero;
            switch (side)
            {
                case Side.Right: position = new Vector3(-1.5f, 0, 0); break;
                case Side.Left: position = new Vector3(1.5f, 0, 0); break;
                case Side.Down: position = new Vector3(0, 0, -1.5f); break;
                case Side.Up: position = new Vector3(0, 0, 1.5f); break;
            }

            return position;
        }

        /// <summary>
        /// Registers the spawned elevator with the stage controller, attaches its ready event only
        /// when CanAddEvent allows, and resets the elevator's data; without a stage controller
        /// nothing happens.
        /// </summary>
        private void SetElevator(GameObject elevatorGameObject)
        {
            if (_stageController != null)
            {
                _stageController.ElevatorController = elevatorGameObject;

                ElevatorController elevatorController = _stageController.ElevatorController.GetComponent<ElevatorController>();
                if (elevatorController)
                {
                    if (elevatorController.CanAddEvent())
                    {
                        elevatorController.OnReady += _stageController.EmitEventOnReady;
                    }

                    elevatorController.ResetData();
                }
            }
        }

        /// <summary>
        /// Places a floor collider over the room footprint and four boundary boxes around it, each
        /// one footprint in size and 10 units high, and converts them to entities unless in editor
        /// debug mode. Example: width 10, length 8 and tile size 4 give a 40 x 32 floor centred at
        /// (20, y, 16) and boxes centred at (-20, 0, 16), (60, 0, 16), (20, 0, -16) and (20, 0, 48)
        /// in map space.
        /// </summary>
        private void GenerateCollider(Transform mapTransform, float roomSizeX, float roomSizeZ, int tileSize)
        {
            _colliderOutSide = new List<GameObject>();
            _colliderOutSideEntity = new List<Entity>();

            // All conversions of one call share these settings and the blob store created in
            // Initialize.
            var conversionSettings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);

            if (floorColliderPrefab != null)
            {
                var floorColliderObject = Instantiate(floorColliderPrefab, mapTransform);
                // The floor keeps the prefab's world y and its y scale; only x and z follow the
                // room.
                floorColliderObject.transform.localPosition = new Vector3(roomSizeX * tileSize / 2, floorColliderPrefab.transform.position.y, roomSizeZ * tileSize / 2);
                floorColliderObject.transform.localScale = new Vector3(roomSizeX * tileSize, floorColliderPrefab.transform.localScale.y, roomSizeZ * tileSize);
                floorColliderObject.transform.name = "Floor Collider";

                if (!debugInEditor)
                {
                    var colliderObjEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(floorColliderObject, conversionSettings);
                    // The entity translation adds the map transform's position and the local
                    // offset. The result depends on that position at the time
                    // HandleOnSpawnPropDone runs, before the map transform is recentred.
                    var wPos = mapTransform.position + floorColliderObject.transform.localPosition;
                    _entityManager.SetComponentData(colliderObjEntity, new Translation { Value = wPos });
                    // The non-uniform scale carries the footprint size to the entity, matching the
                    // GameObject's local scale.
                    _entityManager.AddComponentData(colliderObjEntity, new NonUniformScale { Value = floorColliderObject.transform.localScale });
                    _colliderOutSideEntity.Add(colliderObjEntity);
                }

                _colliderOutSide.Add(floorColliderObject);
            }

            if (outSideColliderPrefab != null)
            {
                var upSideColliderObject = Instantiate(outSideColliderPrefab, mapTransform);
                upSideColliderObject.transform.localPosition = new Vector3(
                    -roomSizeX * tileSize / 2,
                    0,
                    roomSizeZ * tileSize / 2
                );
                upSideColliderObject.transform.localScale = new Vector3(
                    roomSizeX * tileSize,
                    10,
                    roomSizeZ * tileSize
                );
                upSideColliderObject.transform.name = "Up Side Collider";

                if (!debugInEditor)
                {
                    // Boundary entities are converted as the GameObjects stand; unlike the floor,
                    // their translation and scale are not rewritten.
                    var upSideObjEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(upSideColliderObject, conversionSettings);
                    _colliderOutSideEntity.Add(upSideObjEntity);
                }

                var downSideColliderObject = Instantiate(outSideColliderPrefab, mapTransform);
                downSideColliderObject.transform.localPosition = new Vector3(
                    roomSizeX * tileSize + roomSizeX * tileSize / 2,
                    0,
                    roomSizeZ * tileSize / 2
                );
                downSideColliderObject.transform.localScale = new Vector3(
                    roomSizeX * tileSize,
                    10,
                    roomSizeZ * tileSize
                );
                downSideColliderObject.transform.name = "Down Side Collider";

                if (!debugInEditor)
                {
                    var downSideObjEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(downSideColliderObject, conversionSettings);
                    _colliderOutSideEntity.Add(downSideObjEntity);
                }

                var leftSideColliderObject = Instantiate(outSideColliderPrefab, mapTransform);
                leftSideColliderObject.transform.localPosition = new Vector3(
                    roomSizeX * tileSize / 2,
                    0,
                    -roomSizeZ * tileSize / 2
                );
                leftSideColliderObject.transform.localScale = new Vector3(
                    roomSizeX * tileSize,
                    10,
                    roomSizeZ * tileSize
                );
                leftSideColliderObject.transform.name = "Left Side Collider";

                if (!debugInEditor)
                {
                    var leftSideObjEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(leftSideColliderObject, conversionSettings);
                    _colliderOutSideEntity.Add(leftSideObjEntity);
                }

                var leftSideColliderObject1 = Instantiate(outSideColliderPrefab, mapTransform);
                leftSideColliderObject1.transform.localPosition = new Vector3(
                    roomSizeX * tileSize / 2,
                    0,
                    roomSizeZ * tileSize + roomSizeZ * tileSize / 2
                );
                leftSideColliderObject1.transform.localScale = new Vector3(
                    roomSizeX * tileSize,
                    10,
                    roomSizeZ * tileSize
                );
                leftSideColliderObject1.transform.name = "Right Side Collider";

                if (!debugInEditor)
                {
                    var leftSideObjEntity2 = GameObjectConversionUtility.ConvertGameObjectHierarchy(leftSideColliderObject1, conversionSettings);
                    _colliderOutSideEntity.Add(leftSideObjEntity2);
                }

                _colliderOutSide.Add(upSideColliderObject);
                _colliderOutSide.Add(downSideColliderObject);
                _colliderOutSide.Add(leftSideColliderObject);
                _colliderOutSide.Add(leftSideColliderObject1);
            }
        }

        public Transform MapTransform => transform;

        private void GenerateEnvironmentFX()
        {
            // _finalizeData is cleared by ClearMap, so no effects are spawned unless a build
            // completed; a theme roll that picked nothing leaves no effect list.
            var data = _finalizeData;
            if (data != null && data.EnvironmentEffectConfigs != null)
            {
                foreach (var fx in data.EnvironmentEffectConfigs)
                {
                    var prefab = fx.prefab;
                    // Each effect prefab must carry a ParticleSystem on its root; the emitter is
                    // scaled to the room plus padding and its rate grows with that area. Example:
                    // a 10 x 8 room, tile size 4 and padding 2 give 42 x 34, and a particle rate
                    // of 0.1 gives 142.8 per second.
                    var gameObj = Instantiate(prefab, transform);
                    gameObj.transform.position = GetMapCenter();

                    var particleSystem = gameObj.GetComponent<ParticleSystem>();
                    float width = data.WidthRoom * data.TileSize + fx.padding;
                    float height = data.LenghtRoom * data.TileSize + fx.padding;
                    var shape = particleSystem.shape;
                    shape.scale = new Vector3(width, height, 5);

                    var emission = particleSystem.emission;
                    emission.rateOverTime = fx.particleRate * width * height;
                }
            }
        }

        /// <summary>
        /// Registers every obstacle prop from SpawnProp with the chest spawner and the spawn-prop
        /// manager, with the vector field when enemies avoid it, and with the enemy spawner's avoid
        /// list when enemies avoid it or must not spawn there, then converts it to an entity if its
        /// data asks. Props with PropObstacleConfig data register each configured cell; others
        /// register their whole footprint.
        /// </summary>
        private void ConfigPropObstacle()
        {
            if (_propsObstacle.Count > 0)
            {
                var uRandom = URandom.CreateSeeded();
                foreach (var prop in _propsObstacle)
                {
                    var worldPos = prop.worldPosition;
                    var propData = prop.propData;
                    var side = prop.side;
                    var rotation = prop.rotation;

                    var size = propData.size;
                    var obstacleData = propData.obstacleData;

                    // Removes the side shift and adds half the footprint, giving the footprint's
                    // centre. Example: size (2, 3), side Right and tile size 4 add (4, 0, 6) and
                    // remove (0, 0, 12).
                    var spawningPos = worldPos + new Vector3(size.x, 0, size.y) * _initializeData.tileSize / 2 -
                                      GetPositionBySide(side, size) * _initializeData.tileSize;

                    // The obstacle size is passed with y and z swapped, then turned by side and
                    // scaled. Example: obstacle size (1, 2, 3) on Right becomes (1, 3, 2), then
                    // (2, 3, 1), times 4 = (8, 12, 4).
                    var propSize = (float3)(GetSizeBySide(side, new Vector3(obstacleData.size.x, obstacleData.size.z, obstacleData.size.y)) *
                                            _initializeData.tileSize);

                    // Stays true only if no PropObstacleConfig under the prop returns any data, so
                    // the footprint fallback runs only then.
                    var isWallObstacle = true;
                    if (prop.propObj != null)
                    {
                        // Every PropObstacleConfig under the prop contributes its cells; one that
                        // returns no data adds nothing.
                        var hitCells = prop.propObj.GetComponentsInChildren<PropObstacleConfig>();
                        if (hitCells.Length > 0)
                        {
                            foreach (var hitCell in hitCells)
                            {
                                var hitCellData = hitCell.GetObstacleData();
                                if (hitCellData.Count > 0)
                                {
                                    if (isWallObstacle)
                                        isWallObstacle = false;

                                    foreach (var data in hitCellData)
                                    {
                                        var cell = data;
                                        // The radius given to the avoid lists is twice the cell's
                                        // target size on x when a size is set, else the cell's
                                        // radius.
                                        _chestSpawner.AddPositionToAvoidCorrupt(cell.targetPosition, cell.targetSize != Vector3.zero ? cell.targetSize.x * 2 : cell.radius,
                                            " ");
                                        _spawnPropManager.AddPositionToAvoidCorrupt(spawningPos, cell.targetSize != Vector3.zero ? cell.targetSize.x * 2 : cell.radius,
                                            " ");

                                        // The vector field takes a square of the target size, or a
                                        // circle whose diameter is stored in x.
                                        if (obstacleData.enemyAvoid)
                                        {
                                            switch (cell.obstacleType)
                                            {
                                                case ObstacleType.Square:
                                                    _vectorFieldSystem.AddPropInRoom(cell.targetPosition,
                                                        0,
                                                        cell.targetSize,
                                                        Vector3.zero,
                                                        BlockShape.Square);
                                                    break;
                                                case ObstacleType.Radius:
                                                    _vectorFieldSystem.AddPropInRoom(cell.targetPosition,
                                                        0,
                                                        new float3(cell.targetRadius * 2, 0, 0),
                                                        Vector3.zero,
                                                        BlockShape.Circle);
                                                    break;
                                            }
                                        }

                                        // The enemy avoid record uses the cell's target size, or a
                                        // cube of its radius when no size is set.
                                        if (obstacleData.avoidSpawnEnemy || obstacleData.enemyAvoid)
                                        {
                                            if (_autoSpawnManager != null)
                                            {
                                                _autoSpawnManager.PositionAvoidSpawnEnemy.Add(new PositionAvoidSpawnEnemy
                                                {
                                                    name = "",
                                                    position = cell.targetPosition,
                                                    size = cell.targetSize != Vector3.zero ? cell.targetSize : new Vector3(cell.radius, cell.radius, cell.radius)
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The footprint fallback uses the larger of the footprint's x and z as the
                    // avoid radius.
                    if (isWallObstacle)
                    {
                        _chestSpawner.AddPositionToAvoidCorrupt(spawningPos, Mathf.Max(propSize.x, propSize.z), " ");
                        _spawnPropManager.AddPositionToAvoidCorrupt(spawningPos, Mathf.Max(propSize.x, propSize.z), " ");
                        if (obstacleData.enemyAvoid)
                        {
                            switch (obstacleData.obstacleType)
                            {
                                case ObstacleType.Square:
                                    _vectorFieldSystem.AddPropInRoom(spawningPos,
                                        0,
                                        propSize,
                                        Vector3.zero,
                                        BlockShape.Square);
                                    break;
                                case ObstacleType.Radius:
                                    _vectorFieldSystem.AddPropInRoom(spawningPos,
                                        0,
                                        new float3(obstacleData.radius * 2, 0, 0),
                                        Vector3.zero,
                                        BlockShape.Circle);
                                    break;
                            }
                        }

                        if (obstacleData.avoidSpawnEnemy || obstacleData.enemyAvoid)
                        {
                            if (_autoSpawnManager != null)
                            {
                                _autoSpawnManager.PositionAvoidSpawnEnemy.Add(new PositionAvoidSpawnEnemy
                                {
                                    name = "",
                                    position = spawningPos,
                                    size = propSize
                                });
                            }
                        }
                    }

                    // Converts the spawned object itself, not its prefab, and places the entity at
                    // the recorded worldPosition with the prop's rotation; the GameObject is
                    // hidden once the entity exists.
                    if (obstacleData.instantiateEntity)
                    {
                        var propPrefab = prop.propObj;
                        var prefabEntity = ConvertPropToEntity(propPrefab, worldPos, rotation);

                        if (_entityManager.Exists(prefabEntity) && prefabEntity != Entity.Null)
                        {
                            _propEntities.Add(new PropEntitiesData() { propData = propData, worldPosition = worldPos, entity = prefabEntity, propObject = prop.propObj });
                            prop.propObj.SetActive(false);
                            OnEntityInitiated?.Invoke(prefabEntity, propData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Main and side rooms share one random source for their light rolls.
        /// </summary>
        private void ConfigureLight(bool isDeferredRenderMode)
        {
            var uRandom = new URandom();
            ConfigureLightMainRoom(isDeferredRenderMode, uRandom);
            ConfigureLightSideRoom(isDeferredRenderMode, uRandom);
        }

        /// <summary>
        /// When not in deferred mode every collected light is turned off. In deferred mode all are
        /// turned on, then each is rolled against the chance listed for its importance and turned
        /// off when Chancef returns false; an importance without an entry is rolled with 1.
        /// </summary>
        private void ConfigureLightMainRoom(bool isDeferredRenderMode, URandom uRandom)
        {
            if (_lightPropMainRoom.Count == 0)
                return;

            List<LightFXController> lightFXControllers = new List<LightFXController>();
            foreach (var propLight in _lightPropMainRoom)
            {
                if (propLight.propObj == null)
                    continue;

                lightFXControllers.AddRange(propLight.propObj.GetComponentsInChildren<LightFXController>());
            }

            if (!isDeferredRenderMode)
            {
                foreach (var lightFXController in lightFXControllers)
                {
                    lightFXController.TurnOffLight();
                }

                return;
            }

            foreach (var lightFXController in lightFXControllers)
            {
                lightFXController.TurnOnLight();
            }

            if (lightMainRoomImportanceInfos == null || lightMainRoomImportanceInfos.Count == 0)
                return;

            foreach (var lightFXController in lightFXControllers)
            {
                var chance = lightMainRoomImportanceInfos.Find(x => x.lightImportance == lightFXController.LightImportance)?.chance;
                var chanceValue = chance != null ? (float)chance : 1;
                if (!uRandom.Chancef(chanceValue))
                {
                    lightFXController.TurnOffLight();
                }
            }
        }

        /// <summary>
        /// Same steps as the main room, using the side room lights and the side room importance
        /// chances.
        /// </summary>
        private void ConfigureLightSideRoom(bool isDeferredRenderMode, URandom uRandom)
        {
            if (_lightPropSideRoom.Count == 0)
                return;

            List<LightFXController> lightFXControllers = new List<LightFXController>();
            foreach (var propLight in _lightPropSideRoom)
            {
                if (propLight.propObj == null)
                    continue;

                lightFXControllers.AddRange(propLight.propObj.GetComponentsInChildren<LightFXController>());
            }

            if (!isDeferredRenderMode)
            {
                foreach (var lightFXController in lightFXControllers)
                {
                    lightFXController.TurnOffLight();
                }

                return;
            }

            foreach (var lightFXController in lightFXControllers)
            {
                lightFXController.TurnOnLight();
            }

            if (lightSideRoomImportanceInfos == null || lightSideRoomImportanceInfos.Count == 0)
                return;

            foreach (var lightFXController in lightFXControllers)
            {
                var chance = lightSideRoomImportanceInfos.Find(x => x.lightImportance == lightFXController.LightImportance)?.chance;
                var chanceValue = chance != null ? (float)chance : 1;
                if (!uRandom.Chancef(chanceValue))
                {
                    lightFXController.TurnOffLight();
                }
            }
        }

        public Vector3 GetMapCenter()
        {
            return Vector3.zero;
        }
        
        /// <summary>
        /// Tests a transform's position against the colliders stored in its own tile cell only.
        /// Example: position (9.5, 0, -0.5) with tile size 4 checks cell (2, -1). Squares are
        /// tested on x and z only; circles use the full 3D distance against radius times tile size.
        /// </summary>
        public bool IsColliderWithMap(Transform tf)
        {
            if (_positionCollider.Count > 0)
            {
                var pos = tf.transform.position;
                var tileSize = _initializeData.tileSize;
                var cellPos = new Vector2Int(Mathf.FloorToInt(pos.x / tileSize), Mathf.FloorToInt(pos.z / tileSize));
                if (_positionCollider.ContainsKey(cellPos))
                {
                    foreach (var positionCollider in _positionCollider[cellPos])
                    {
                        var collider = positionCollider;
                        switch (collider.obstacleData.obstacleType)
                        {
                            case ObstacleType.Square: {
                                var size = collider.obstacleData.size * tileSize;
                                var targetPosition = collider.position;
                                
                                var posDebug1 = new Vector3(targetPosition.x, 0, targetPosition.z) + new Vector3(size.x, 0, -size.z) / 2;
                                var posDebug2 = new Vector3(targetPosition.x, 0, targetPosition.z) + new Vector3(size.x, 0, +size.z) / 2;
                                var posDebug3 = new Vector3(targetPosition.x, 0, targetPosition.z) + new Vector3(-size.x, 0, -size.z) / 2;
                                var posDebug4 = new Vector3(targetPosition.x, 0, targetPosition.z) + new Vector3(-size.x, 0, +size.z) / 2;
                                // Accepts the point when it lies between the (-x, -z) corner 3
                                // and the (+x, +z) corner 2, each a half-size step from the stored
                                // centre. Example: centre (10, 0, 10), obstacle size (1, 1, 1) and
                                // tile size 4 give the box x 8..12, z 8..12.
                                if (posDebug3.x <= pos.x && pos.x <= posDebug2.x && posDebug3.z <= pos.z && pos.z <= posDebug2.z)
                                {
                                    return true;
                                }
                                break;
                            }
                            
                            
                            // Example: radius 0.5 and tile size 4 accept points within 2 units of
                            // the stored position.
                            case ObstacleType.Radius: {
                                if (Vector3.Distance(pos, collider.position) <= collider.obstacleData.radius * tileSize)
                                {
                                    return true;
                                }
                                break;   
                            }
                        }
                        
                    }
                }
            }

            return false;
        }

        public void AddPositionCollider(Vector3 position, ObstacleData obstacleData)
        {
            var tileSize = _initializeData.tileSize;
            // Uses the same floor-based cell key as IsColliderWithMap, so negative positions fall
            // into negative cells: x = -0.5 with tile size 4 is cell -1. Duplicates are kept in
            // the bucket.
            var cellPos = new Vector2Int(Mathf.FloorToInt(position.x / tileSize), Mathf.FloorToInt(position.z / tileSize));
            if (!_positionCollider.ContainsKey(cellPos))
            {
                _positionCollider.Add(cellPos, new List<PositionCollider>() { new PositionCollider() { position = position, obstacleData = obstacleData} });
            }
            else
            {
                var lst = _positionCollider[cellPos];
                lst.Add(new PositionCollider() { position = position, obstacleData = obstacleData});
                _positionCollider[cellPos] = lst;
            }
        }
        
        public Vector3 ClampPosition(Transform tf, Vector3 position, float4 mapLayout)
        {
            return position;
        }

        #region Memory Profiler

        /// <summary>
        /// Writes a native-object memory snapshot to persistentDataPath, named after the master
        /// state machine's current state and a new GUID so files never overwrite each other; the
        /// completion callback does nothing.
        /// </summary>
        public void CaptureMemoryProfiler()
        {
            string nameFile = $"{Guid.NewGuid()}";

            var masterSM = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            if (masterSM != null)
            {
                nameFile = $"{masterSM.CurrentState.ToString()}" + " - " + nameFile;
            }

            string path = Application.persistentDataPath + "/" + nameFile + ".snap";
            Debug.LogError($"Captured Memory Profiler : {path}");
            UnityEngine.Profiling.Memory.Experimental.MemoryProfiler.TakeSnapshot(path, delegate(string fileName, bool e)
            {
            },  UnityEngine.Profiling.Memory.Experimental.CaptureFlags.NativeObjects);
        }

        #endregion

        /// <summary>
        /// Returns the finalize data's own list, not a copy, so callers that change it change the
        /// build result; without finalize data each call returns a new empty list.
        /// </summary>
        public List<Vector2Int> listCellObstacle    
        {
          get
          {
              if (_finalizeData != null)
              {
                  return _finalizeData.CellFloorObstacle;
              }

              return new List<Vector2Int>();
          }
        }

        /// <summary>
        /// With debugDraw on, draws the vector field blocks in cyan, the enemy spawn avoid boxes in
        /// red, the chest spawner's blocked spots in yellow and the colliders stored by
        /// AddPositionCollider in white.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (debugDraw)
            {
                if (_vectorFieldSystem != null)
                {
                    var list = _vectorFieldSystem.vectorBlockList;
                    foreach (var vector in list)
                    {
                        Gizmos.color = Color.cyan;
                        // Blocks from the first list are drawn 8 units tall whatever their stored
                        // height.
                        var size = (Vector3)vector.size;
                        size.y = 8f;
                        switch (vector.shape)
                        {
                            case BlockShape.Circle:
                                // Circle sizes store the diameter in x, as ConfigPropObstacle
                                // passes radius times 2, so the sphere uses half of it.
                                Gizmos.DrawWireSphere((Vector3)vector.center, vector.size.x / 2);
                                break;
                            case BlockShape.Square:
                                Gizmos.DrawWireCube((Vector3)vector.center, size);
                                break;
                        }
                    }

                    var listInRoom = _vectorFieldSystem.vectorBlockPropInRoomList;
                    foreach (var vector in listInRoom)
                    {
                        Gizmos.color = Color.cyan;
                        var size = (Vector3)vector.size;
                        switch (vector.shape)
                        {
                            case BlockShape.Circle:
                                Gizmos.DrawWireSphere((Vector3)vector.center, vector.size.x / 2);
                                break;
                            case BlockShape.Square:
                                Gizmos.DrawWireCube((Vector3)vector.center, size);
                                break;
                        }
                    }
                }

                if (_autoSpawnManager != null)
                {
                    foreach (var positionAvoidSpawnEnemy in _autoSpawnManager.PositionAvoidSpawnEnemy)
                    {
                        Gizmos.color = Color.red;
                        // Each box is shrunk by 0.2 and clamped to at least 0.4 per axis so it
                        // stays visible; the lists below use their own shrink and minimum.
                        var cubeSize = positionAvoidSpawnEnemy.size - new Vector3(0.2f, 0.2f, 0.2f);
                        cubeSize = new Vector3(Mathf.Max(0.4f, cubeSize.x), Mathf.Max(0.4f, cubeSize.y), Mathf.Max(0.4f, cubeSize.z));
                        Gizmos.DrawWireCube(positionAvoidSpawnEnemy.position, cubeSize);
                    }
                }

                if (_chestSpawner != null)
                {
                    foreach (var targetPropPosition in _chestSpawner.PositionCantSpawn)
                    {
                        Gizmos.color = Color.yellow;
                        var cubeSize = Vector3.one * targetPropPosition.radius - new Vector3(0.4f, 0.4f, 0.4f);
                        cubeSize = new Vector3(Mathf.Max(0.2f, cubeSize.x), Mathf.Max(0.2f, cubeSize.y), Mathf.Max(0.2f, cubeSize.z));
                        Gizmos.DrawWireCube(targetPropPosition.position, cubeSize);
                    }
                }

                if (_positionCollider.Count > 0)
                {
                    foreach (var (key, values) in _positionCollider)
                    {
                        foreach (var positionCollider in values)
                        {
                            var collider = positionCollider;
                            switch (collider.obstacleData.obstacleType)
                            {
                                case ObstacleType.Square:
                                    Gizmos.color = Color.white;
                                    var cubeSize = collider.obstacleData.size * _initializeData.tileSize - new Vector3(0.6f, 0.6f, 0.6f);
                                    cubeSize = new Vector3(Mathf.Max(0.1f, cubeSize.x), Mathf.Max(0.1f, cubeSize.y), Mathf.Max(0.1f, cubeSize.z));
                                    Gizmos.DrawWireCube(collider.position, cubeSize);
                                    break;
                                case ObstacleType.Radius:
                                    Gizmos.color = Color.white;
                                    var radius = collider.obstacleData.radius;
                                    radius = Mathf.Max(0.1f, radius);
                                    Gizmos.DrawWireSphere(collider.position, radius);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One entity created by this class, with the data, position and object it came from;
        /// ClearMap reads only the entity.
        /// </summary>
        [Serializable]
        private struct PropEntitiesData
        {
            public PropData propData;
            public Entity entity;
            public Vector3 worldPosition;
            public GameObject propObject;
        }

        private void CalculateMemory(SideRoomThemeData sideRoomThemeData)
        {
            long memSize = 0;
            foreach (var theme in _currentThemeData)
            {
                var memPrefabs = theme.CalculateMemoryData();
                memSize += memPrefabs;
            }

            if (sideRoomThemeData != null)
            {
                memSize += sideRoomThemeData.CalculateMemoryData();
            }

            float memSizeInMB = memSize / Mathf.Pow(1024, 2f);
            Debug.LogError($"Memory Load : ({memSize} bytes) - ({memSizeInMB} mb)");
        }

        private void CalculateObjectMemory(UnityEngine.Object obj)
        {
            long memSize = Profiler.GetRuntimeMemorySizeLong(obj);
            float memSizeInMB = memSize / Mathf.Pow(1024, 2f);
            Debug.LogError($"Memory Load : ({memSize} bytes) - ({memSizeInMB} mb)");
        }
    }
}
