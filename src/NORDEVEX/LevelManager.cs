/*
 * Runs one level of a run: LoadLevel takes the map type and theme from the map data rolled for the
 * run, gets the level data from the game master or the manifest, builds the map with one of two
 * generators, works out the playable rectangle and plans when chests appear. StartLevel then moves
 * the stage controller and sets the level running. While running, Update advances a timer, raises
 * the end event for timed levels and spawns the planned chests. ClearLevel removes props, map and
 * chests. The run start and run end events roll and reset the per-run map data, and leaving the
 * main menu clears any loaded level.
 */
using System;
using System.Collections.Generic;
using NORDEVEX.FSM;
using Cinemachine;
using DG.Tweening;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using NORDEVEX.DungeonGenerator;
using VContainer;
using Random = System.Random;


namespace NORDEVEX
{
    public class LevelManager : MonoBehaviour, ILevelSpawner, ILevelLayoutProvider
    {
        /// <summary>
        /// Set only by the first Awake; a later instance leaves it pointing at the first one.
        /// </summary>
        public static LevelManager Instance;

        /// <summary>
        /// -1 means no level has been loaded yet; CurrentLevelData still passes this value to the
        /// manifest when no level data is held.
        /// </summary>
        private int currentLevel = -1;
        public event Action eventStartLevel, eventLoadLevel, eventEndLevel, eventClearLevel;

        private LevelDataManifest levelDataManifest;
        public LevelDataManifest LevelDataManifest => levelDataManifest;

        [SerializeField] private MapDataManifest _mapDataManifest; // Load map theo Level
        private MapType _currentMapType;
        private ThemeType _currentThemeType;
        /// <summary>
        /// Rolled per difficulty at run start, read by GetMapType for each level, and emptied at
        /// run end.
        /// </summary>
        private List<MapConfigByLevelSetData> _currentDataMapAllRun = new List<MapConfigByLevelSetData>();
        private List<SetRule> _setRule = new List<SetRule>();
        private TrapConfig _trapConfig;

        private IMapGenerator mapGenerator;
        private IMapGeneratorV2 _mapGeneratorV2;
        private IChestSpawner _chestSpawner;
        private IBreakablePropManager _breakablePropManager;
        private IGameMaster _gameMaster;
        private IStageController _elevatorController;
        private ISpawnPropManager _spawnPropManager;
        private MasterGameStateMachine _masterStateMachine;
        private ICharacterStatProvider _characterStatProvider;
        private ICharacterActor _characterActor;
        private IGameStateProvider _gameStateProvider;

        /// <summary>
        /// Playable rectangle on the ground plane: x and y hold the minimum world x and z, z and w
        /// hold width and depth; see LoadMap for how it is built.
        /// </summary>
        private float4 _protoMapLayout;
        public float4 MapLayout => _protoMapLayout;
        

        private float elapsedTime;
        public float ElapsedTime
        {
            get => elapsedTime;
            set => elapsedTime = value;
        }

        private bool startedLevel;
        private Transform mapTransform;
        private URandom _uRandom;
        /// <summary>
        /// Chests planned for this level, bonus included; currentNumberChest counts how many the
        /// timer has spawned so far.
        /// </summary>
        private int numberChest = 0;
        private int currentNumberChest = 0;
        private LevelData _currentLevelData;
        /// <summary>
        /// Spawn points as fractions of the chest spawn window, sorted largest first;
        /// CheckSpawnChest removes each one once it passes.
        /// </summary>
        private List<float> _spawnProgress = new List<float>();
        public bool UseMapGeneratorV2 => _currentMapType == MapType.MapV2;
        public ThemeType CurrentThemeType => _currentThemeType;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }

            // TAGameManager.Instance must already exist when this Awake runs.
            levelDataManifest = TAGameManager.Instance.LevelDataManifest;

            // V1 maps are built under this transform, and ClearMap takes it back to remove them.
            mapTransform = new GameObject("Map Transform").transform;
            mapTransform.SetParent(transform);

            mapGenerator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
            _mapGeneratorV2 = CoreLifetimeScope.SharedContainer.Resolve<IMapGeneratorV2>();
            _chestSpawner = CoreLifetimeScope.SharedContainer.Resolve<IChestSpawner>();
            _breakablePropManager = CoreLifetimeScope.SharedContainer.Resolve<IBreakablePropManager>();
            _gameMaster = CoreLifetimeScope.SharedContainer.Resolve<IGameMaster>();
            _elevatorController = CoreLifetimeScope.SharedContainer.Resolve<IStageController>();
            _spawnPropManager = CoreLifetimeScope.SharedContainer.Resolve<ISpawnPropManager>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _gameStateProvider.OnRunStart += OnRunStart;
            _gameStateProvider.OnRunEnd += OnRunEnd;
            currentLevel = -1;

            _gameMaster.Initialize();
            
            _masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            _masterStateMachine.OnStateChange += HandleMasterStateChange;
        }

        private void HandleMasterStateChange(MasterGameState state)
        {
            // Only a change away from the main menu clears the level; moving between other states
            // leaves it alone.
            if (_masterStateMachine.PreviousState == MasterGameState.MainMenu && state != MasterGameState.MainMenu)
            {
                ClearLevel();
                currentLevel = -1;
            }
        }

        void Update()
        {
            if (!startedLevel)
                return;

            if (GameStateMachine.Instance.IsState(StateID.GamePlaying))
            {
                // The timer stops while the hero is reviving.
                elapsedTime += _characterActor.IsReviving ? 0 : UnityEngine.Time.deltaTime;
                // Held at zero each frame the stage controller is not ready, so level time counts
                // only from the moment it is ready.
                if (!_elevatorController.IsReady)
                {
                    elapsedTime = 0;
                }

                var levelData = CurrentLevelData;
                // A duration of zero or less means no time limit. Once the limit is reached the
                // end event fires again on each later playing frame while these conditions hold.
                if (levelData.levelDuration > 0 && elapsedTime >= levelData.levelDuration)
                {
                    eventEndLevel?.Invoke();
                }
                CheckSpawnChest();
            }
        }

        void CheckSpawnChest()
        {
            var chestConfig = CurrentLevelData.chestData;
            // The cap is checked against the spawner's own count of chests in the scene, not
            // against currentNumberChest.
            var mainRoomChestCap = LevelDataManifest.maxNumberChestInScene + _characterStatProvider.BarrelBonus;
            // Both window edges are exclusive, and spawning stops once the planned count has been
            // spawned.
            if (elapsedTime > chestConfig.timeStartSpawnChest && elapsedTime < chestConfig.timeStartSpawnChest + chestConfig.durationSpawnChest 
                                                                     && currentNumberChest < numberChest)
            {
                // Example: window start 10 s and duration 20 s at elapsed 15 s gives a progress of
                // (15 - 10) / 20 = 0.25.
                var timeProgress = (elapsedTime - chestConfig.timeStartSpawnChest) / chestConfig.durationSpawnChest;
                // Walks backward so that removals do not shift entries not yet visited. Because
                // the list is sorted largest first, the earliest points sit at the end. A point
                // that has passed is removed even when the cap blocks its chest, so that chest is
                // dropped and not retried.
                for (var i = _spawnProgress.Count - 1; i >= 0; i--)
                {
                    var progress = _spawnProgress[i];
                    if (timeProgress > progress)
                    {
                        _spawnProgress.Remove(_spawnProgress[i]);
                        // spawn chest.
                        if (_chestSpawner.CurrentNumberChest >= mainRoomChestCap)
                            continue;
                        _chestSpawner.SpawnChestInMainRoom(1, MapLayout);
                        currentNumberChest += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Makes a weighted table of progress steps i/100, for i from currentProgress up to 99,
        /// using the curve value at each step as its weight, then rolls number times. Steps with no
        /// positive weight are left out. If the whole curve is zero or negative, the list comes
        /// back empty and the timer spawns no chests.
        /// </summary>
        List<float> CreateDataSpawnChest(URandom uRandom, int number, int currentProgress = 0)
        {
            var chestData = CurrentLevelData.chestData;
            var curve = chestData.animationCurve;

            var table = new ChancefTable<float>();
            for (var i = currentProgress; i < 100; i++)
            {
                // Example: i = 25 gives progress 0.25, weighted by curve.Evaluate(0.25).
                var progress = i / 100f;
                var chance = curve.Evaluate(progress);
                if (chance > 0)
                {
                    table.AddRange(chance, progress);
                }
            }

            var numberSpawnData = new List<float>();
            if (table.CanRoll)
            {
                // roll n lần để tạo tỉ lệ. 
                for (var i = 0; i < number; i++)
                {
                    var chanceRoll = table.RollWithinMaxRange(uRandom);
                    numberSpawnData.Add(chanceRoll);
                }

                // Sorted largest first so the backward loop in CheckSpawnChest meets the smallest
                // progress first.
                numberSpawnData.Sort((a, b) => b.CompareTo(a));
            }

            return numberSpawnData;
        }

        public void SpawnChestTest(Vector3 heroPosition)
        {
            var spawnPos = RGUtility.RandomPositionNearby(heroPosition, 5f);

            _chestSpawner.SpawnChest(spawnPos, Quaternion.identity);
        }

        public bool IsTimeLimitLevel => CurrentLevelData != null && CurrentLevelData.levelDuration > 0;
        public float GetTimeLimit => CurrentLevelData == null ? 0: CurrentLevelData.levelDuration;

        public bool IsLevelStarted => startedLevel;

        /// <summary>
        /// The order matters: LoadMap fills _currentLevelData through its callback before anything
        /// below reads chestData.
        /// </summary>
        public void LoadLevel(int level)
        {
            currentLevel = level;
            elapsedTime = 0;
            // The callback runs inside LoadMap after the map type is chosen and before the layout
            // and generation, which both read CurrentLevelData.
            LoadMap(() =>
            {
                if (levelDataManifest.useGameMaster)
                    _currentLevelData = _gameMaster.GenerateLevelData(currentLevel);
                else
                    _currentLevelData = levelDataManifest.GetLevelData(currentLevel);
            });
            // Unity's integer Range excludes the maximum, so y + 1 makes y itself a possible count.
            numberChest = UnityEngine.Random.Range(_currentLevelData.chestData.numbersChest.x,
                _currentLevelData.chestData.numbersChest.y + 1);
            // Example: numbersChest (2, 4) gives 2 to 4 chests; with BarrelBonus 1.4 the rounded
            // bonus of 1 makes it 3 to 5.
            currentNumberChest = 0;
            // A fresh seeded generator for each level drives the spawn-time rolls.
            _uRandom = URandom.CreateSeeded();
            var barrelBonusExtraSpawn = Mathf.RoundToInt(_characterStatProvider.BarrelBonus);
            numberChest += barrelBonusExtraSpawn;
  
            _spawnProgress = CreateDataSpawnChest(_uRandom, numberChest, 0);
            
            eventLoadLevel?.Invoke();
        }

        /// <summary>
        /// Call after LoadLevel; Update reads the level data as soon as startedLevel is true.
        /// </summary>
        public void StartLevel()
        {
            startedLevel = true;

            StartElevator();

            eventStartLevel?.Invoke();
        }

        /// <summary>
        /// The generator to clear is chosen from _currentMapType, which is the type of the last map
        /// loaded.
        /// </summary>
        public void ClearLevel()
        {
            elapsedTime = 0;
            startedLevel = false;

            _spawnPropManager.ClearProp();

            if (UseMapGeneratorV2)
            {
                _mapGeneratorV2.ClearMap();
            }
            else
            {
                mapGenerator.ClearMap(mapTransform);
            }
            _chestSpawner.HandleOnClearMap();
            _breakablePropManager.HandleOnClearMap();
            numberChest = 0;
            currentNumberChest = 0;
            eventClearLevel?.Invoke();
        }

        public int CurrentLevel
        {
            get => currentLevel;
            set => currentLevel = value;
        }

        /// <summary>
        /// Uses the level data type's implicit bool test. When no level data is held, it falls back
        /// to a manifest lookup by currentLevel.
        /// </summary>
        public LevelData CurrentLevelData =>  _currentLevelData ? _currentLevelData : levelDataManifest.GetLevelData(currentLevel);

        /// <summary>
        /// Builds a new dictionary on every read and uses _currentLevelData directly, without the
        /// fallback, so a level must have been loaded first.
        /// </summary>
        public Dictionary<EnemyID, EnemyData> CurrentEnemiesDataDict
        {
            get
            {
                var enemiesDict = new Dictionary<EnemyID, EnemyData>();
                foreach (var EnemyID in _currentLevelData.GetAllEnemyIDsCurrentLevel())
                {
                    enemiesDict[EnemyID] = TAGameManager.Instance.enemiesDataDict[EnemyID];
                }

                return enemiesDict;
            }
        }

        public Dictionary<EnemyID, Entity> CurrentEnemiesEntityDict
        {
            get
            {
                var enemiesDict = new Dictionary<EnemyID, Entity>();
                foreach (var EnemyID in _currentLevelData.GetAllEnemyIDsCurrentLevel())
                {
                    enemiesDict[EnemyID] = TAGameManager.Instance.enemiesEntityDict[EnemyID];
                }

                return enemiesDict;
            }
        }

        public int TotalEnemyInLevel => _currentLevelData.TotalEnemy();

        public void SpawnChest(Vector3 position)
        {
            _chestSpawner.SpawnChest(position, Quaternion.identity);
        }

        public float4 GetLevelLayoutRect()
        {
            return _protoMapLayout;
        }
        
        public void SetLevelLayoutRect(float4 rect)
        {
            _protoMapLayout = rect;
        }
        
        /// <summary>
        /// Edges are inclusive and y is ignored. Example: with the rectangle from LoadMap's example
        /// (x 11 to 39, z 22 to 58), a point at x = 39 is inside and one at x = 40 is outside.
        /// </summary>
        public bool IsWithinLevelLayout(float3 position)
        {
            return position.x >= _protoMapLayout.x && position.z >= _protoMapLayout.y &&
                   position.x <= _protoMapLayout.x + _protoMapLayout.z &&
                   position.z <= _protoMapLayout.y + _protoMapLayout.w;
        }

        /// <summary>
        /// Only x and z are clamped; y passes through. Example: with that rectangle, (45, 3, 10)
        /// becomes (39, 3, 22).
        /// </summary>
        public float3 ClampPosition(float3 position)
        {
            position.x = math.clamp(position.x, _protoMapLayout.x, _protoMapLayout.x + _protoMapLayout.z);
            position.z = math.clamp(position.z, _protoMapLayout.y, _protoMapLayout.y + _protoMapLayout.w);
            return position;
        }

        /// <summary>
        /// With no manifest assigned, the defaults hold: MapV1, Floor1, empty rules and no trap
        /// config.
        /// </summary>
        public void GetMapType(int level, out MapType mapType, out ThemeType themeType, out List<SetRule> setRule, out TrapConfig trapConfig)
        {
            mapType = MapType.MapV1;
            themeType = ThemeType.Floor1;
            setRule = new List<SetRule>();
            trapConfig = null;
            if(_mapDataManifest != null)
            {
                _mapDataManifest.GetMapTypeByLevel(_currentDataMapAllRun, level, out mapType, out themeType, out setRule, out trapConfig);
            }
        }
        
        void OnRunStart()
        {
            RollDataMapAllRun();
        }
        
        void OnRunEnd()
        {
            _currentDataMapAllRun?.Clear();
            _setRule?.Clear();
            _currentMapType = MapType.MapV1;
            _currentThemeType = ThemeType.Floor1;
        }
        
        /// <summary>
        /// Rolls for the difficulty passed in instead of the current one.
        /// </summary>
        void TestRollMapAllRun(DifficultyID difficultyID)
        {
            if(_mapDataManifest != null)
            {
                _currentDataMapAllRun = _mapDataManifest.RollDataMapAllRun(difficultyID);
            }
        }
        
        void RollDataMapAllRun()
        {
            if (_mapDataManifest != null)
            {
                var currentDifficultyID = _gameStateProvider.CurrentDifficultyModifier.difficultyID;
                _currentDataMapAllRun = _mapDataManifest.RollDataMapAllRun(currentDifficultyID);
            }
        }

        private void LoadMap(Action levelDataCallback)
        {
           var currentDifficultyID = _gameStateProvider.CurrentDifficultyModifier.difficultyID;
            GetMapType(currentLevel, out var mapType, out var themeType, out var setRule, out var trapConfig);
            _currentMapType = mapType;
            _currentThemeType = themeType;
            _setRule = setRule;
            _trapConfig = trapConfig;
            levelDataCallback();
            var levelData = CurrentLevelData;
            // The room is shrunk on each side by the jitter margin. Example: offset (10, 0, 20),
            // jitter (1, 2) and room (30, 40) give x = 11, y = 22, width 28 and depth 36.
            _protoMapLayout.x = levelData.mapData.offsetPosition.x + levelData.mapData.jitterClampHeroPos.x;
            _protoMapLayout.y = levelData.mapData.offsetPosition.z + levelData.mapData.jitterClampHeroPos.y;
            _protoMapLayout.z = levelData.mapData.roomSize.x - levelData.mapData.jitterClampHeroPos.x * 2;
            _protoMapLayout.w = levelData.mapData.roomSize.y - levelData.mapData.jitterClampHeroPos.y * 2;
            // V2 first removes any V1 map, then builds a grid sized in tiles. Example: a 30 by 40
            // room with tile size 2 gives 15 by 20 tiles.
            if (mapType == MapType.MapV2)
            {
                mapGenerator.ClearMap(mapTransform);

                _mapGeneratorV2.StartSpawnMap(themeType, setRule, trapConfig,
                    levelData.mapData.roomSize.x / levelData.mapData.tileSize,
                    levelData.mapData.roomSize.y / levelData.mapData.tileSize, currentLevel, levelData.mapData.tileSize);
            }
            else if (mapType == MapType.MapV1)
            {
                // V1 first removes any V2 map. A map type that is neither V1 nor V2 gets no
                // clearing and no generation here.
                _mapGeneratorV2.ClearMap();
                mapGenerator.GenerateMap(levelData, mapTransform);
            }

            // Props are placed for every map type, using the shrunk layout together with the full
            // room size.
            _spawnPropManager.SpawnPropRandomInMap(levelData.level, this._protoMapLayout,
                new UnityEngine.Vector2(this._currentLevelData.mapData.roomSize.x,
                    this._currentLevelData.mapData.roomSize.y));
        }

   
        void StartElevator()
        {
            _elevatorController.SetMove();
        }

        public void EmitEventEndLevel()
        {
            eventEndLevel?.Invoke();
        }

        private void OnDrawGizmos()
        {
            // Draws only when the rectangle has positive size: a 4-unit-tall box at its center, at
            // height 0.
            if (_protoMapLayout.z > 0 && _protoMapLayout.w > 0)
            {
                Gizmos.color = UnityEngine.Color.green;
                var center = _protoMapLayout.xy + _protoMapLayout.zw * 0.5f;
                Gizmos.DrawWireCube(new Vector3(center.x, 0, center.y), new Vector3(_protoMapLayout.z, 4f, _protoMapLayout.w));
            }
        }
    }
}
