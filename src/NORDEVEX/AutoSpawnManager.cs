/*
 * Runs a floor in three phases driven by ILevelSpawner events: HandleLoadLevel resets,
 * HandleStartLevel turns the floor's waves into SpawnGroups, and Update spends those groups over
 * ElapsedTime. Initialize must run first, because the events, GenerateLevelData and every spawn
 * path rely on the resolved services and _random. All spawning funnels into Spawn, which records
 * each entity in _aliveEnemies. That list is shared by the victory checks, KillAll,
 * LoadTransformPoints and ResetWanderingBehaviourAfterElevator. _burstCenter is set once per
 * SpawnDue batch and read by PickSpawnPosition in Burst mode.
 */
using System;
using System.Collections.Generic;
using NORDEVEX.FSM;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    /// <summary>
    /// The game master of a run. GenerateLevelData builds each floor's waves with an
    /// EnemyWaveGenerator (level scores, staple waves, elites, the boss of the last floors). Once
    /// the elevator is ready the floor's waves are spawned as ECS enemies, instances of the enemy
    /// prefab entities WorldContainer built, placed by their location mode inside the level layout
    /// and away from the avoided areas. The floor is won when every wave is spent and no enemy is
    /// left, or at the time limit unless a boss still lives: the remaining enemies are killed,
    /// eventVictory is raised and the game proceeds to victory. Bosses with a controller prefab get
    /// it instantiated and wired (entity, spawner, data) before its Start.
    /// </summary>
    public class AutoSpawnManager : MonoBehaviour, IGameMaster, IEnemySpawner, ISpawnerManager, IMarkedEnemyManager
    {
        /// <summary>
        /// Listing an enemy here makes IsBossID true even when controller is null. Only a non-null
        /// controller gets instantiated.
        /// </summary>
        [Serializable]
        public class BossPrefab
        {
            public EnemyID enemyID;
            public BossController controller;
        }

        /// <summary>
        /// Spawn state for one enemy config of one wave. spawned counts up to total, and nextBurst
        /// is read only in Burst mode.
        /// </summary>
        private class SpawnGroup
        {
            public EnemyConfig config;
            public float startTime;
            public int total;
            public int spawned;
            public float nextBurst;
        }

        /// <summary>
        /// isBoss is what keeps HandleEndLevel from declaring victory while such an entity lives.
        /// </summary>
        private struct SpawnedEnemy
        {
            public Entity entity;
            public bool isBoss;
        }

        [Header("Wave Generation")]
        [SerializeField] private WaveGenerationProfile waveGenerationProfile;
        [SerializeField] private LevelScores levelScores;
        [SerializeField] private StapleWaveTemplate stapleWaveTemplate;

        [Header("Spawn Location")]
        [SerializeField] private Vector2 aroundHeroRadius = new Vector2(6f, 10f);
        [SerializeField] private Vector2 farRadius = new Vector2(14f, 20f);
        [SerializeField] private float burstRadius = 2f;
        /// <summary>
        /// The distance to the hero is measured on the XZ plane only.
        /// </summary>
        [SerializeField] private float minDistanceToHero = 4f;
        /// <summary>
        /// If every try fails, the last candidate is used anyway. With zero tries, the hero's own
        /// position is returned.
        /// </summary>
        [SerializeField] private int maxPositionTries = 10;
        /// <summary>
        /// IsAvoided reads only the x and z of this size.
        /// </summary>
        [SerializeField] private Vector3 elevatorAvoidSize = new Vector3(4f, 4f, 4f);

        [Header("Boss")]
        [SerializeField] private List<BossPrefab> bossPrefabs = new List<BossPrefab>();
        [SerializeField] private Slider healthBarPrefab;
        [SerializeField] private Transform healthBarContainer;

        /// <summary>
        /// This value is added to every spawn's attack skill chance, on top of any config modifier.
        /// </summary>
        [SerializeField] private float globalChanceAttackSkillModifier;

        /// <summary>
        /// It is raised at most once per floor, after KillAll and before ProceedToVictory.
        /// </summary>
        public event Action eventVictory;

        private readonly List<PositionAvoidSpawnEnemy> _positionAvoidSpawnEnemy = new List<PositionAvoidSpawnEnemy>();
        private readonly List<SpawnGroup> _spawnGroups = new List<SpawnGroup>();
        /// <summary>
        /// These entries may already be dead until PruneDeadEnemies runs. Spawn adds every entity
        /// it creates, whether or not it has unit components.
        /// </summary>
        private readonly List<SpawnedEnemy> _aliveEnemies = new List<SpawnedEnemy>();

        private IGameStateProvider _gameStateProvider;
        private ILevelSpawner _levelSpawner;
        private ILevelLayoutProvider _levelLayoutProvider;
        private IHeroPositionProvider _heroPositionProvider;
        private IStageController _stageController;
        private ICharacterStatProvider _characterStatProvider;
        private IWaveGenenerationModifier _waveGenerationModifier;
        private IStatisticTracker _statisticTracker;

        /// <summary>
        /// _random supplies only the wave generator seeds. Placement and timing use
        /// UnityEngine.Random.
        /// </summary>
        private URandom _random;
        /// <summary>
        /// Burst-located enemies of one batch cluster around this centre. Public spawn calls
        /// outside SpawnDue reuse the last centre.
        /// </summary>
        private Vector3 _burstCenter;
        private bool _isLevelRunning;
        private bool _isVictory;

        public List<PositionAvoidSpawnEnemy> PositionAvoidSpawnEnemy => _positionAvoidSpawnEnemy;
        /// <summary>
        /// A spawn is marked only when both this flag and the spawn's canMarkEnemy argument are
        /// true.
        /// </summary>
        public bool CanMarkedEnemy { get; set; }
        public float GlobalChanceAttackSkillModifier => globalChanceAttackSkillModifier;

        private static EntityManager EntityManager => World.DefaultGameObjectInjectionWorld.EntityManager;

        #region IGameMaster

        /// <summary>
        /// Called from LevelManager.Awake, once the container is built.
        /// </summary>
        public void Initialize()
        {
            // The services come from the shared container. The container must already be built, or
            // Resolve fails.
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            _heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _stageController = CoreLifetimeScope.SharedContainer.Resolve<IStageController>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _waveGenerationModifier = CoreLifetimeScope.SharedContainer.Resolve<IWaveGenenerationModifier>();
            _statisticTracker = CoreLifetimeScope.SharedContainer.Resolve<IStatisticTracker>();
            // A new seeded generator is created per Initialize and is used by GenerateLevelData
            // below.
            _random = URandom.CreateSeeded();

            _levelSpawner.eventLoadLevel += HandleLoadLevel;
            _levelSpawner.eventStartLevel += HandleStartLevel;
            _levelSpawner.eventEndLevel += HandleEndLevel;
            _gameStateProvider.OnRunEnd += HandleRunEnd;
        }

        /// <summary>
        /// The manifest's floor with its waves generated for this run: the floor's score over its
        /// duration, the template's staple waves and elites (plus the hero's elite bonus).
        /// </summary>
        public LevelData GenerateLevelData(int level)
        {
            var source = waveGenerationProfile.levelDataManifest.GetLevelData(level);
            // Each call creates a new LevelData instance, so the manifest's floor asset is never
            // modified.
            var levelData = ScriptableObject.CreateInstance<LevelData>();
            levelData.name = $"GeneratedLevel_{level}";
            levelData.level = level;
            levelData.levelDuration = source.levelDuration;
            levelData.expMultiplier = source.expMultiplier;
            levelData.chestData = source.chestData;
            levelData.mapData = source.mapData;

            // Each generator is seeded with a fresh draw from _random.
            var generator = new EnemyWaveGenerator(waveGenerationProfile, _random.Next(0, int.MaxValue),
                _gameStateProvider.CurrentDifficultyModifier, stapleWaveTemplate,
                _gameStateProvider.GameConfig.enabledStageEnemies, _levelSpawner.UseMapGeneratorV2,
                _levelSpawner.CurrentThemeType);
            // For example, a template giving 2 elites for this level plus a bonus of 1 yields 3.
            // Without a template, only the bonus counts.
            var numberElite = (stapleWaveTemplate ? stapleWaveTemplate.GetEliteCount(level) : 0) + _waveGenerationModifier.EliteCountBonus;
            var stapleWaves = stapleWaveTemplate ? stapleWaveTemplate.stapleWaves : new List<StapleWave>();
            levelData.waveConfigs = generator.GenerateWaves(levelScores.GetScore(level), level, source.levelDuration,
                numberElite, stapleWaves);
            return levelData;
        }

        #endregion

        #region Floor

        private void HandleLoadLevel()
        {
            _spawnGroups.Clear();
            _aliveEnemies.Clear();
            _isLevelRunning = false;
            _isVictory = false;
        }

        /// <summary>
        /// Each enemy group of each wave starts at its wave's start plus up to timeJitter seconds;
        /// ordinary groups are scaled by the difficulty's and the hero's enemy amount.
        /// </summary>
        private void HandleStartLevel()
        {
            _spawnGroups.Clear();
            var levelData = _levelSpawner.CurrentLevelData;
            var difficulty = _gameStateProvider.CurrentDifficultyModifier;
            // For example, a difficulty modifier of 0.2 plus a hero modifier of 0.3 gives 1.5, so
            // a group of 10 becomes 15.
            var amountMod = 1f + (difficulty ? difficulty.enemyAmountModifier : 0f) + _waveGenerationModifier.EnemyAmountModifier;
            foreach (var wave in levelData.waveConfigs)
            {
                // There is one draw per wave, so all groups of a wave start together. A negative
                // jitter counts as 0.
                var startTime = wave.timeStart + Random.Range(0f, Mathf.Max(0f, wave.timeJitter));
                foreach (var config in wave.enemyConfigs)
                {
                    // Empty groups and placeholder IDs are dropped here and never count toward
                    // allSpawned.
                    if (config.maxNumbers <= 0 || config.enemyID == EnemyID.None || config.enemyID == EnemyID.IsDummy) continue;
                    var single = config.isElite || IsBossID(config.enemyID);
                    _spawnGroups.Add(new SpawnGroup
                    {
                        config = config,
                        startTime = startTime,
                        total = single ? config.maxNumbers : Mathf.Max(1, Mathf.RoundToInt(config.maxNumbers * amountMod)),
                        nextBurst = startTime
                    });
                }
            }

            // This is set last, so Update ignores the floor until every group exists.
            _isLevelRunning = true;
        }

        /// <summary>
        /// The time limit is reached: the floor is won unless a boss still lives.
        /// </summary>
        private void HandleEndLevel()
        {
            // The guard ignores the event before the floor starts and after a victory.
            if (!_isLevelRunning || _isVictory) return;
            PruneDeadEnemies();
            // With a boss alive, the floor goes on past the time limit until Update finds every
            // group spent and nothing alive, or the final boss dies.
            if (_aliveEnemies.Exists(x => x.isBoss)) return;
            Victory(false);
        }

        private void HandleRunEnd()
        {
            // The reset clears _isLevelRunning, so Update stops spawning after the run ends.
            HandleLoadLevel();
        }

        private void Update()
        {
            if (!_isLevelRunning || _isVictory) return;
            if (!GameStateMachine.Instance.IsState(StateID.GamePlaying) || !_stageController.IsReady) return;

            // A dead final boss wins the run outright, before any further spawning this frame.
            if (_gameStateProvider.IsFinalBossDie)
            {
                Victory(true);
                return;
            }

            var time = _levelSpawner.ElapsedTime;
            var allSpawned = true;
            // Every group gets its chance each frame. One group still owing enemies blocks the
            // empty-field victory.
            foreach (var group in _spawnGroups)
            {
                SpawnDue(group, time);
                if (group.spawned < group.total) allSpawned = false;
            }

            PruneDeadEnemies();
            // Victory runs before the end-level event, so _isVictory is already set when it fires.
            // The as-cast emits nothing when the spawner is not a LevelManager.
            if (allSpawned && _aliveEnemies.Count == 0)
            {
                Victory(false);
                (_levelSpawner as LevelManager)?.EmitEventEndLevel();
            }
        }

        /// <summary>
        /// Immediate spawns the whole group at its start; Burst spawns an equal share every
        /// burstInterval (± jitter) until spawnDuration; the others spread the group evenly over
        /// spawnDuration.
        /// </summary>
        private void SpawnDue(SpawnGroup group, float time)
        {
            // A group is idle before its start and once it is fully spawned.
            if (time < group.startTime || group.spawned >= group.total) return;
            var config = group.config;
            int due;
            switch (config.enemySpawnMode)
            {
                case SpawnMode.Immediate:
                    due = group.total;
                    break;
                case SpawnMode.Burst:
                    // nextBurst starts at startTime, so the first burst fires as soon as the group
                    // starts.
                    if (time < group.nextBurst) return;
                    // A non-positive interval spawns the whole group at once, which also avoids
                    // dividing by zero below.
                    if (config.burstInterval <= 0f)
                    {
                        due = group.total;
                        break;
                    }
                    // For example, spawnDuration 10 with interval 3 gives floor(3.33)+1 = 4
                    // bursts. A total of 10 then spawns ceil(2.5) = 3 per burst, reaching 3, 6, 9
                    // and 10.
                    var bursts = Mathf.Max(1, Mathf.FloorToInt(config.spawnDuration / config.burstInterval) + 1);
                    due = Mathf.Min(group.total, group.spawned + Mathf.CeilToInt(group.total / (float)bursts));
                    // If the jitter reaches the interval, the next burst can land at or before the
                    // current time and fire again next frame.
                    group.nextBurst = time + config.burstInterval + Random.Range(-config.burstIntervalJitter, config.burstIntervalJitter);
                    break;
                default:
                    // This is a linear ramp. With total 10, spawnDuration 20 and 5 seconds
                    // elapsed, the target is ceil(10 × 0.25) = 3. The ceiling makes the first
                    // spawn happen on the first frame after the start.
                    due = config.spawnDuration <= 0f
                        ? group.total
                        : Mathf.CeilToInt(group.total * Mathf.Clamp01((time - group.startTime) / config.spawnDuration));
                    break;
            }

            if (due <= group.spawned) return;
            // There is one centre per batch, drawn in Random mode, so it is not tied to the hero.
            _burstCenter = PickSpawnPosition(SpawnLocationMode.Random);
            // spawned advances even when Spawn returns Entity.Null, so a missing prefab cannot
            // stall the group. Only the group's first ordinary enemy is offered as markable.
            for (; group.spawned < due; group.spawned++)
            {
                // Only a controller ends a kept-alive boss, so bosses without one can die.
                if (IsBossID(config.enemyID))
                    SpawnBossEnemy(config.enemyID, bossPrefabs.Exists(x => x.enemyID == config.enemyID && x.controller != null));
                else if (config.isElite)
                    SpawnElite(config.enemyID, false, config);
                else
                    SpawnEnemy(config.enemyID, false, 0f, false, false, 0f, false, config, group.spawned == 0);
            }
        }

        /// <summary>
        /// Kills every enemy left, raises eventVictory and proceeds to the floor's (or the run's)
        /// victory. Also the dev key's shortcut.
        /// </summary>
        public void WinFloor()
        {
            Victory(false);
        }

        private void Victory(bool isFinalVictory)
        {
            // The method is idempotent: Update, HandleEndLevel and WinFloor can all reach it, but
            // only the first call acts.
            if (_isVictory) return;
            _isVictory = true;
            // KillAll runs first, so eventVictory listeners already see an empty alive list.
            KillAll();
            eventVictory?.Invoke();
            _gameStateProvider.ProceedToVictory(isFinalVictory);
        }

        private void KillAll()
        {
            var entityManager = EntityManager;
            foreach (var enemy in _aliveEnemies)
            {
                // Enemies are ended by setting die rather than being destroyed. Entries without a
                // UnitMoveComponent are simply dropped from the list.
                if (!entityManager.Exists(enemy.entity) || !entityManager.HasComponent<UnitMoveComponent>(enemy.entity)) continue;
                var move = entityManager.GetComponentData<UnitMoveComponent>(enemy.entity);
                move.die = true;
                entityManager.SetComponentData(enemy.entity, move);
            }

            _aliveEnemies.Clear();
        }

        private void PruneDeadEnemies()
        {
            var entityManager = EntityManager;
            // && binds tighter than ||, so an entry is removed when its entity is gone, or when it
            // has a move component whose die flag is set.
            _aliveEnemies.RemoveAll(x => !entityManager.Exists(x.entity)
                                         || entityManager.HasComponent<UnitMoveComponent>(x.entity)
                                         && entityManager.GetComponentData<UnitMoveComponent>(x.entity).die);
        }

        private bool IsBossID(EnemyID enemyID)
        {
            // Without a profile, only bossPrefabs membership counts.
            return bossPrefabs.Exists(x => x.enemyID == enemyID)
                   || waveGenerationProfile && (waveGenerationProfile.miniBossIDs.Contains(enemyID)
                                                || waveGenerationProfile.finalBossIDs.Contains(enemyID));
        }

        #endregion

        #region Positions

        /// <summary>
        /// A point on the ground inside the level layout for the location mode, retried while it
        /// falls in an avoided area or too close to the hero.
        /// </summary>
        private Vector3 PickSpawnPosition(SpawnLocationMode mode)
        {
            // The rect is read as a float4 (x, y) origin with width z along world x and depth w
            // along world z, as the clamping below shows.
            var rect = _levelLayoutProvider.GetLevelLayoutRect();
            var hero = _heroPositionProvider.GetTargetPosition();
            // The hero's position is the result if no try runs.
            var position = hero;
            for (var i = 0; i < maxPositionTries; i++)
            {
                switch (mode)
                {
                    case SpawnLocationMode.AroundHero:
                        position = RGUtility.RandomPositionNearby(hero, aroundHeroRadius.y, aroundHeroRadius.x);
                        break;
                    case SpawnLocationMode.Far:
                        position = RGUtility.RandomPositionNearby(hero, farRadius.y, farRadius.x);
                        break;
                    case SpawnLocationMode.Burst:
                        position = RGUtility.RandomPositionNearby(_burstCenter, burstRadius);
                        break;
                    case SpawnLocationMode.MapEdge:
                        position = RandomPointOnEdge(rect);
                        break;
                    default:
                        // The default case is uniform over the whole layout.
                        position = new Vector3(rect.x + Random.Range(0f, rect.z), 0f, rect.y + Random.Range(0f, rect.w));
                        break;
                }

                // Candidates outside the layout are pulled onto its border and flattened to the
                // ground.
                position.x = Mathf.Clamp(position.x, rect.x, rect.x + rect.z);
                position.z = Mathf.Clamp(position.z, rect.y, rect.y + rect.w);
                position.y = 0f;
                var farFromHero = Vector2.Distance(new Vector2(position.x, position.z), new Vector2(hero.x, hero.z)) >= minDistanceToHero;
                // A candidate is accepted once it is far enough from the hero and outside every
                // avoided area. Otherwise the loop tries again, keeping the last candidate.
                if (farFromHero && !IsAvoided(position)) break;
            }

            return position;
        }

        private static Vector3 RandomPointOnEdge(float4 rect)
        {
            var along = Random.value;
            // Each of the four sides is picked with equal chance, and the point is uniform along
            // it. Cases 0 and 1 are the minimum-z and maximum-z sides, and cases 2 and 3 are the
            // minimum-x and maximum-x sides.
            switch (Random.Range(0, 4))
            {
                case 0: return new Vector3(rect.x + along * rect.z, 0f, rect.y);
                case 1: return new Vector3(rect.x + along * rect.z, 0f, rect.y + rect.w);
                case 2: return new Vector3(rect.x, 0f, rect.y + along * rect.w);
                default: return new Vector3(rect.x + rect.z, 0f, rect.y + along * rect.w);
            }
        }

        /// <summary>
        /// Avoided areas are boxes centred on their position, size being the full extent.
        /// </summary>
        private bool IsAvoided(Vector3 position)
        {
            foreach (var area in _positionAvoidSpawnEnemy)
            {
                // Only x and z are tested, and boundaries count as inside. An area at the origin
                // with size 4 covers |x| ≤ 2 and |z| ≤ 2.
                if (Mathf.Abs(position.x - area.position.x) <= area.size.x * 0.5f
                    && Mathf.Abs(position.z - area.position.z) <= area.size.z * 0.5f)
                    return true;
            }

            return false;
        }

        public void AddElevatorPosition(Vector3 position)
        {
            // Each call adds another area of elevatorAvoidSize. Existing entries are kept.
            _positionAvoidSpawnEnemy.Add(new PositionAvoidSpawnEnemy { name = "Elevator", position = position, size = elevatorAvoidSize });
        }

        #endregion

        #region IEnemySpawner

        public Entity SpawnEnemy(EnemyID enemyID, bool isBoss, float cullChance, bool relocate,
            bool isStationary, float lifetime, bool isLevelBoss, float3 statsModifier)
        {
            // A cull chance of 0.25 skips roughly one call in four, returning Entity.Null without
            // spawning.
            if (cullChance > 0f && Random.value < cullChance) return Entity.Null;
            // The caller's modifiers are added to the global ones. This overload always spawns
            // around the hero, unmarked and not elite.
            statsModifier += new float3(GlobalSpeedModifier(isBoss), GlobalHealthModifier(isBoss), GlobalDamageModifier(isBoss));
            return Spawn(enemyID, PickSpawnPosition(SpawnLocationMode.AroundHero), isBoss, false, relocate, isStationary,
                lifetime, isLevelBoss, false, statsModifier, GlobalChanceAttackSkillModifier, false);
        }

        public Entity SpawnEnemy(EnemyID enemyID, bool isBoss, float cullChance, bool relocate,
            bool isStationary, float lifetime, bool isLevelBoss, EnemyConfig enemyConfig, bool canMarkEnemy)
        {
            if (cullChance > 0f && Random.value < cullChance) return Entity.Null;
            // Config and global fractions are summed per stat, for example a config health of 0.5
            // plus a difficulty of 0.2 gives 0.7.
            var statsModifier = new float3(
                enemyConfig.speedModifier + GlobalSpeedModifier(isBoss),
                enemyConfig.healthModifier + GlobalHealthModifier(isBoss),
                enemyConfig.damageModifier + GlobalDamageModifier(isBoss));
            return Spawn(enemyID, PickSpawnPosition(enemyConfig.locationSpawnMode), isBoss, enemyConfig.isElite, relocate,
                isStationary, lifetime, isLevelBoss, false, statsModifier,
                enemyConfig.attackChanceModifier + GlobalChanceAttackSkillModifier, canMarkEnemy);
        }

        /// <summary>
        /// A boss listed in bossPrefabs gets its controller instantiated and wired to the entity.
        /// </summary>
        public Entity SpawnBossEnemy(EnemyID enemyID, bool keepAlive)
        {
            // Only final bosses count as level bosses. Mini bosses do not.
            var isLevelBoss = waveGenerationProfile && waveGenerationProfile.finalBossIDs.Contains(enemyID);
            var statsModifier = new float3(GlobalSpeedModifier(true), GlobalHealthModifier(true), GlobalDamageModifier(true));
            var bossPrefab = bossPrefabs.Find(x => x.enemyID == enemyID);
            var entity = Spawn(enemyID, PickSpawnPosition(SpawnLocationMode.Far), true, false, false, false, 0f,
                isLevelBoss, keepAlive, statsModifier, GlobalChanceAttackSkillModifier, false);
            // Failed spawns and bosses without a controller get no controller.
            if (entity == Entity.Null || bossPrefab == null || bossPrefab.controller == null) return entity;

            var entityManager = EntityManager;
            // The tag is added only when the prefab entity lacks it.
            if (!entityManager.HasComponent<BossTag>(entity)) entityManager.AddComponentData(entity, new BossTag());
            // The controller's Awake runs inside Instantiate, before these setters. Its Start
            // comes later and sees them.
            var controller = Instantiate(bossPrefab.controller, entityManager.GetComponentData<Translation>(entity).Value, Quaternion.identity);
            controller.SetEntity(entity);
            controller.SetSpawner(this);
            controller.SetEnemyData(waveGenerationProfile ? waveGenerationProfile.enemyManifest.GetData(enemyID) : null);
            return entity;
        }

        public Entity SpawnEliteEnemy(EnemyID enemyID, bool keepAlive)
        {
            // Without a profile, the modifier is its type's default value.
            var modifier = waveGenerationProfile ? waveGenerationProfile.defaultEliteModifier : default;
            return SpawnElite(enemyID, keepAlive, new EnemyConfig
            {
                enemyID = enemyID,
                isElite = true,
                locationSpawnMode = SpawnLocationMode.Far,
                damageModifier = modifier.damageModifier,
                speedModifier = modifier.speedModifier,
                healthModifier = modifier.healthModifier,
                attackChanceModifier = modifier.attackChangeModifier
            });
        }

        /// <summary>
        /// Elites use the non-boss global modifiers and are always markable. Because isBoss is
        /// false, they never block the time-limit victory.
        /// </summary>
        private Entity SpawnElite(EnemyID enemyID, bool keepAlive, EnemyConfig config)
        {
            var statsModifier = new float3(
                config.speedModifier + GlobalSpeedModifier(false),
                config.healthModifier + GlobalHealthModifier(false),
                config.damageModifier + GlobalDamageModifier(false));
            return Spawn(enemyID, PickSpawnPosition(config.locationSpawnMode), false, true, false, false, 0f, false,
                keepAlive, statsModifier, config.attackChanceModifier + GlobalChanceAttackSkillModifier, true);
        }

        public float GlobalSpeedModifier(bool isBoss)
        {
            // Without a difficulty, each global modifier is 0. Otherwise bosses read the boss
            // fields and everything else reads the enemy fields.
            var difficulty = _gameStateProvider.CurrentDifficultyModifier;
            if (!difficulty) return 0f;
            return isBoss ? difficulty.bossSpeedModifier : difficulty.enemySpeedModifier;
        }

        public float GlobalHealthModifier(bool isBoss)
        {
            var difficulty = _gameStateProvider.CurrentDifficultyModifier;
            if (!difficulty) return 0f;
            return isBoss ? difficulty.bossHealthModifier : difficulty.enemyHealthModifier;
        }

        public float GlobalDamageModifier(bool isBoss)
        {
            var difficulty = _gameStateProvider.CurrentDifficultyModifier;
            if (!difficulty) return 0f;
            return isBoss ? difficulty.bossDamageModifier : difficulty.enemyDamageModifier;
        }

        /// <summary>
        /// The units stop wandering and head for the hero again.
        /// </summary>
        public void ResetWanderingBehaviourAfterElevator()
        {
            var entityManager = EntityManager;
            foreach (var enemy in _aliveEnemies)
            {
                // Dead entries and entities without SeekTarget are skipped. The list is not pruned
                // here.
                if (!entityManager.Exists(enemy.entity) || !entityManager.HasComponent<SeekTarget>(enemy.entity)) continue;
                var seek = entityManager.GetComponentData<SeekTarget>(enemy.entity);
                seek.wanderingTimer = 0f;
                seek.seekOtherTarget = false;
                entityManager.SetComponentData(enemy.entity, seek);
            }
        }

        /// <summary>
        /// Instantiates the enemy's prefab entity at position facing the hero and sets its unit
        /// components: statsModifier holds the (speed, health, damage) fractions added to 1; the
        /// hero's enemy speed stat is the level speed factor; a marked enemy gets the marked
        /// health and speed mods.
        /// </summary>
        private Entity Spawn(EnemyID enemyID, Vector3 position, bool isBoss, bool isElite, bool relocate, bool isStationary,
            float lifetime, bool isLevelBoss, bool keepAlive, float3 statsModifier, float attackChanceModifier, bool canMarkEnemy)
        {
            // Without a prefab entity, nothing is instantiated or recorded, and callers receive
            // Entity.Null.
            if (!TAGameManager.Instance.enemiesEntityDict.TryGetValue(enemyID, out var prefab) || prefab == Entity.Null)
            {
                Debug.LogWarning($"[AutoSpawnManager] No prefab entity for enemy {enemyID}");
                return Entity.Null;
            }

            var entityManager = EntityManager;
            var entity = entityManager.Instantiate(prefab);
            entityManager.SetComponentData(entity, new Translation { Value = position });
            if (entityManager.HasComponent<Rotation>(entity))
            {
                // The facing direction is flattened onto the XZ plane. normalizesafe falls back to
                // +Z when the hero stands on the spawn point.
                var toHero = (float3)_heroPositionProvider.GetTargetPosition() - (float3)position;
                toHero.y = 0f;
                entityManager.SetComponentData(entity, new Rotation { Value = quaternion.LookRotationSafe(math.normalizesafe(toHero, new float3(0f, 0f, 1f)), math.up()) });
            }

            var isMarked = canMarkEnemy && CanMarkedEnemy;
            // For example, a health fraction of 0.5 gives ×1.5, and a marked elite with a mod of
            // 0.2 then gets ×1.8.
            var healthMul = 1f + statsModifier.y;
            var speedMul = 1f + statsModifier.x;
            if (isMarked)
            {
                healthMul *= 1f + (isElite ? _characterStatProvider.MarkedEliteHealthMod : _characterStatProvider.MarkedEnemyHealthMod);
                speedMul *= 1f + _characterStatProvider.MarkedEnemySpeedMod;
            }

            if (entityManager.HasComponent<UnitStatComponent>(entity))
            {
                var stat = entityManager.GetComponentData<UnitStatComponent>(entity);
                stat.enemyID = enemyID;
                stat.isBoss = isBoss;
                stat.relocate = relocate;
                // A non-positive maxHealth falls back to health. For example, a prefab with health
                // 100, maxHealth 0 and multiplier 1.8 starts at 180 of 180.
                stat.maxHealth = (stat.maxHealth > 0f ? stat.maxHealth : stat.health) * healthMul;
                stat.health = stat.maxHealth;
                // Melee and projectile damage share the same fraction. The attack chance is added
                // rather than multiplied.
                stat.damage *= 1f + statsModifier.z;
                stat.damageProjectile *= 1f + statsModifier.z;
                stat.attackSkillChance += attackChanceModifier;
                entityManager.SetComponentData(entity, stat);
                // The floor's spawned exp, against which the DPS line reads the hero's gain.
                _statisticTracker.AddEnemySpawn(enemyID, stat.discardExp ? 0 : stat.experience);
            }

            if (entityManager.HasComponent<UnitMoveComponent>(entity))
            {
                var move = entityManager.GetComponentData<UnitMoveComponent>(entity);
                move.enemyID = enemyID;
                // die is cleared here, so the instance starts alive whatever the prefab holds.
                move.die = false;
                move.isBoss = isBoss;
                move.isLevelBoss = isLevelBoss;
                move.isElite = isElite;
                move.isMarked = isMarked;
                move.keepAlive = keepAlive;
                move.isStationary = isStationary;
                // A lifetime of 0 or less means the unit has no lifetime.
                move.hasLifetime = lifetime > 0f;
                move.lifetime = lifetime;
                move.age = 0f;
                move.speedMod = speedMul;
                // This factor is kept apart from speedMod. A hero EnemySpeedMod of 0.1 gives 1.1.
                move.levelSpeedMod = 1f + _characterStatProvider.EnemySpeedMod;
                entityManager.SetComponentData(entity, move);
            }

            _aliveEnemies.Add(new SpawnedEnemy { entity = entity, isBoss = isBoss });
            return entity;
        }

        #endregion

        #region ISpawnerManager

        /// <summary>
        /// Spawns amount units of the command's enemy (entityID) around its position.
        /// </summary>
        public void ExecuteSummonCommand(AbilityCommand summonCommand)
        {
            // The first unit spawns at the exact position and the rest scatter within burstRadius.
            // An amount of 0 or less spawns nothing.
            for (var i = 0; i < summonCommand.amount; i++)
            {
                var position = i == 0 ? (Vector3)summonCommand.position : RGUtility.RandomPositionNearby(summonCommand.position, burstRadius);
                ExecuteSpawnCommand((EnemyID)summonCommand.entityID, position);
            }
        }

        public Entity ExecuteSpawnCommand(EnemyID enemyID, float3 position)
        {
            // Summons get only the non-boss global modifiers and are never marked or elite.
            var statsModifier = new float3(GlobalSpeedModifier(false), GlobalHealthModifier(false), GlobalDamageModifier(false));
            return Spawn(enemyID, position, false, false, false, false, 0f, false, false, statsModifier,
                GlobalChanceAttackSkillModifier, false);
        }

        /// <summary>
        /// Adds the position of every living spawned enemy.
        /// </summary>
        public void LoadTransformPoints(NativeList<float3> list)
        {
            // Pruning comes first, so only living entities are added. The list is appended to, not
            // cleared.
            PruneDeadEnemies();
            var entityManager = EntityManager;
            foreach (var enemy in _aliveEnemies)
                list.Add(entityManager.GetComponentData<Translation>(enemy.entity).Value);
        }

        /// <summary>
        /// Counts this frame's kills for the run statistics.
        /// </summary>
        public void UpdateCounting(NativeList<EnemyDeathData> deathCollector)
        {
            var elites = 0;
            foreach (var death in deathCollector)
                if (death.isElite) elites++;

            // Every death counts once toward kills, and elites are also counted separately.
            _gameStateProvider.IncreaseKillCount(deathCollector.Length);
            if (elites > 0) _gameStateProvider.IncreaseEliteKillCount(elites);
        }

        /// <summary>
        /// The seek speed of the enemy's prefab under the global and level speed factors.
        /// </summary>
        public float GetCurrentEnemySpeed(EnemyID enemyID)
        {
            if (!TAGameManager.Instance.enemiesEntityDict.TryGetValue(enemyID, out var prefab) || !EntityManager.HasComponent<SeekTarget>(prefab))
                return 0f;
            // For example, a prefab speed of 4 with a global modifier of 0.25 and a hero modifier
            // of 0.1 gives 4 × 1.25 × 1.1 = 5.5. Marked multipliers are not included.
            return EntityManager.GetComponentData<SeekTarget>(prefab).speed * (1f + GlobalSpeedModifier(false)) * (1f + _characterStatProvider.EnemySpeedMod);
        }

        public float GetEnemyHitDistance(EnemyID enemyID)
        {
            if (!TAGameManager.Instance.enemiesEntityDict.TryGetValue(enemyID, out var prefab) || !EntityManager.HasComponent<UnitMoveComponent>(prefab))
                return 0f;
            // This reads the prefab's value, so modifiers on spawned instances are not reflected.
            // Unknown enemies give 0.
            return EntityManager.GetComponentData<UnitMoveComponent>(prefab).hitDistance;
        }

        /// <summary>
        /// A new bar under healthBarContainer; null without a prefab.
        /// </summary>
        public Slider CreateHealthBar()
        {
            if (healthBarPrefab == null) return null;
            var bar = Instantiate(healthBarPrefab, healthBarContainer);
            // The bar is activated so that it shows even if the prefab is saved inactive.
            bar.gameObject.SetActive(true);
            return bar;
        }

        #endregion
    }
}
