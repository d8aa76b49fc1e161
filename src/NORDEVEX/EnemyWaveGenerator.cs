/*
 * Turns a seeded random stream, a level and a target score into a list of timed enemy waves.
 * GenerateWaves drives everything: it picks a template, optionally rolls a scripted wave, adds
 * staple, template and elite waves, assigns start times and spawn durations, converts each wave's
 * share of the score budget into enemy counts, and may append a boss wave. Every pick draws from
 * the one URandom created in the constructor, so for a given seed the outcome depends on the exact
 * order of these calls. Enemy pools come from the profile, filtered by difficulty, tier, map theme
 * and the scripted-enemy list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class EnemyWaveGenerator
    {
        /// <summary>
        /// Supplies the enemy pools, tier and boss lists, the burst interval range and the
        /// manifests used to score enemies.
        /// </summary>
        private WaveGenerationProfile _profile;
        private StapleWaveTemplate _stapleWaveTemplate;
        /// <summary>
        /// Seeded once in the constructor and shared by every random choice, so adding or
        /// reordering a draw changes all later picks for the same seed.
        /// </summary>
        private URandom _random;
        private DifficultyModifierData _difficultyModifierData;
        /// <summary>
        /// When true, elite picks also draw from the profile's staged elite list.
        /// </summary>
        private bool _enableStagedEnemies;
        /// <summary>
        /// When true, enemies from the profile's map-theme list that match _mapThemeType join the
        /// normal and elite pools.
        /// </summary>
        private bool _useMapThemeEnemy;
        private ThemeType _mapThemeType;

        public EnemyWaveGenerator(
            WaveGenerationProfile profile,
            int seed,
            DifficultyModifierData difficultyModifierData,
            StapleWaveTemplate stapleWaveTemplate,
            bool enableStagedEnemies,
            bool useMapThemeEnemy,
            ThemeType themeType)
        {
            _profile = profile;
            _random = new URandom(seed);
            _difficultyModifierData = difficultyModifierData;
            _stapleWaveTemplate = stapleWaveTemplate;
            _enableStagedEnemies = enableStagedEnemies;
            _useMapThemeEnemy = useMapThemeEnemy;
            _mapThemeType = themeType;
        }

        /// <summary>
        /// The budget is targetScore.score * duration; for example 10 * 60 gives 600 points. A
        /// scripted wave takes its powerDraw fraction first (0.2 leaves 480). Each staple wave
        /// takes its bucketValue share of what remains and, in Subtract mode only, removes it (0.25
        /// takes 120 and leaves 360). Each template construct then takes bucketValue of that final
        /// remainder. Elite and boss waves get no budget share and keep their fixed count of one.
        /// </summary>
        public List<WaveConfig> GenerateWaves(LevelScores.Score targetScore,
            int targetLevel,
            float duration,
            int numberElite,
            List<StapleWave> stapleWaves)
        {
            //Pick template
            var template = SelectTemplate(targetLevel);
            var resultList = new List<WaveConfig>();

            Debug.Log($"Generate from template {template}");

            // Maps each budgeted wave to its point share. Only waves entered here get maxNumbers
            // and modifiers overwritten in the scoring loop below.
            var pointer = new Dictionary<WaveConfig, float>();
            // Records which waves came from template constructs, so the timing loop can apply a
            // construct's fixed normalized start time.
            var waveConstructs = new Dictionary<WaveConfig, WaveConstruct>();

            var totalBucket = targetScore.score * duration;
            var scriptedEvent = RollScriptedEvent(targetLevel, stapleWaves);
            if (scriptedEvent != null)
            {
                var powerDrawToSpend = scriptedEvent.powerDraw * totalBucket;
                totalBucket -= powerDrawToSpend;
                var wave = ConstructScriptedWave(scriptedEvent);
                pointer.Add(wave, powerDrawToSpend);
                resultList.Add(wave);
                Debug.Log("Rolled ScriptedEvent at lvl " + targetLevel);
            }

            // Each staple's share is taken from the running totalBucket, so in Subtract mode later
            // staples get a fraction of an already reduced budget.
            foreach (var stapleWave in stapleWaves)
            {
                var powerDrawToSpend = totalBucket * stapleWave.bucketValue;
                if (stapleWave.bucketMode == BucketMode.Subtract)
                    totalBucket -= powerDrawToSpend;

                var wave = ConstructStapleWave(stapleWave);
                pointer.Add(wave, powerDrawToSpend);
                resultList.Add(wave);
            }

            foreach (var waveConstruct in template.waveConstructs)
            {
                var waveConfig = ConstructWave(waveConstruct, targetLevel);
                resultList.Add(waveConfig);
                var powerDrawToSpend = totalBucket * waveConstruct.bucketValue;
                pointer.Add(waveConfig, powerDrawToSpend);
                waveConstructs.Add(waveConfig, waveConstruct);
            }

            if (numberElite > 0)
            {
                // Elite configs start from the profile's default elite modifiers, and the score's
                // speed and health modifiers are added on top. The scoring loop leaves them alone
                // because elites are not in the pointer map.
                var eliteWaves = ConstructEliteWaves(targetLevel, numberElite, _profile.defaultEliteModifier);
                resultList.AddRange(eliteWaves);

                foreach (var eliteWave in eliteWaves)
                foreach (var eliteConfig in eliteWave.enemyConfigs)
                {
                    eliteConfig.speedModifier += targetScore.speedMod;
                    eliteConfig.healthModifier += targetScore.healthMod;
                }
            }

            // Waves are staggered one second apart in list order (0, 1, 2, ...). This overwrites
            // any start time the construct methods set.
            var counter = 0f;
            foreach (var wave in resultList)
            {
                wave.timeStart = counter;
                counter++;

                if (waveConstructs.ContainsKey(wave))
                {
                    var waveConstruct = waveConstructs[wave];
                    // A construct with autoStartTime off starts at a fraction of the duration,
                    // e.g. 0.5 of 60 gives 30.
                    if (!waveConstruct.autoStartTime)
                        wave.timeStart = duration * Mathf.Clamp01(waveConstruct.normalizedStartTime);
                }

                // Non-elite enemies keep spawning until one second before the end. For example,
                // with duration 60 and timeStart 2, spawnDuration is 57. Elites get a one-second
                // window.
                var spawnTime = duration - wave.timeStart - 1;
                foreach (var enemyConfig in wave.enemyConfigs)
                    if (!enemyConfig.isElite)
                        enemyConfig.spawnDuration = spawnTime;
                    else
                        enemyConfig.spawnDuration = 1;
            }

            var levelStatMod = _profile
                .levelDataManifest
                .GetStatMod(targetLevel);

            var scale = _profile.levelDataManifest.GetScaleFactor(targetLevel);

            foreach (var pair in pointer)
            {
                foreach (var enemyConfig in pair.Key.enemyConfigs)
                {
                    // The unit score is the enemy's own score at this level's stat modifier times
                    // the level scale. The count is the wave's share divided by that, rounded, so
                    // 120 points at 15 per unit gives 8 enemies.
                    var basicEnemyUnitScore = _profile.enemyManifest.GetData(enemyConfig.enemyID).CalcScore(levelStatMod) * scale;
                    var totalEnemy = Mathf.RoundToInt(pair.Value / basicEnemyUnitScore);
                    Debug.Log(string.Format("Gen Wave {0} unitScore {1} totalEnemy {2}", enemyConfig.enemyID, basicEnemyUnitScore, totalEnemy));
                    enemyConfig.maxNumbers = totalEnemy;
                    // Assignment, not addition, so budgeted waves end up with exactly the score's
                    // modifiers.
                    enemyConfig.speedModifier = targetScore.speedMod;
                    enemyConfig.healthModifier = targetScore.healthMod;
                }
            }

            //Generate Mini boss
            if (_profile.miniBossIDs.Count > 0 && targetLevel >= 19)
            {
                var isNotFinalBoss =
                    !_difficultyModifierData.isFinalBoss;

                var unlockStatusProvider = CoreLifetimeScope
                    .SharedContainer
                    .Resolve<IUnlockStatusProvider>();
                // Reads unlock state from the shared DI container; the final boss is picked only
                // when no RatGate condition is left uncompleted.
                var isTowerDone = !unlockStatusProvider.HasUncompletedCondition(NORDEVEX.Collector.CollectorEventType.RatGate);

                // On a final-boss level with that condition still open, the wave is still added
                // with EnemyID.IsDummy.
                var bossTypeID = EnemyID.IsDummy;
                if (isNotFinalBoss)
                    bossTypeID = RGUtility.Pick(_profile.miniBossIDs, _random);
                else if (isTowerDone)
                    bossTypeID = RGUtility.Pick(_profile.finalBossIDs, _random);
                var enemyConfig = new EnemyConfig
                {
                    enemyID = bossTypeID,
                    maxNumbers = 1,
                    enemySpawnMode = SpawnMode.Continuous,
                    locationSpawnMode = SpawnLocationMode.Far,
                    spawnDuration = 2
                };

                var waveConfig = new WaveConfig
                {
                    timeStart = 1,
                    timeJitter = 0,
                    enemyConfigs = new List<EnemyConfig> { enemyConfig }
                };

                resultList.Add(waveConfig);
            }

            return resultList;
        }

        /// <summary>
        /// Walks scripted descriptions in order and returns the first that passes. Because of the
        /// &amp;&amp; short-circuit, the chance roll consumes a random draw only when the level
        /// range and overlap checks already pass.
        /// </summary>
        ScriptedWaveDescription RollScriptedEvent(int targetLevel, List<StapleWave> stapleWaves)
        {
            if (_stapleWaveTemplate == null)
                return null;

            foreach (var evt in _stapleWaveTemplate.scriptedWaveDescriptions)
            {
                var inLevelRange = evt.levelSelector.x <= targetLevel && evt.levelSelector.y >= targetLevel;
                // Skips an event when a staple wave names the same enemy explicitly. Staple waves
                // that pick by meta type do not count.
                var noStapleWaveOverlay = !stapleWaves.Any(x => !x.useMetaType && x.enemyID == evt.scriptedEnemy);

                if (inLevelRange && noStapleWaveOverlay && _random.Chancef(evt.occurenceChance))
                {
                    return evt;
                }
            }

            return null;
        }

        WaveConfig ConstructScriptedWave(ScriptedWaveDescription scriptedEvent)
        {
            var enemyConfig = new EnemyConfig();
            var waveConfig = new WaveConfig() { enemyConfigs = new List<EnemyConfig>() { enemyConfig } };
            waveConfig.timeJitter = 1;
            waveConfig.timeStart = 1;
            enemyConfig.enemyID = scriptedEvent.scriptedEnemy;
            enemyConfig.enemySpawnMode = scriptedEvent.randomSpawnMode ? RandomSpawnMode(_random) : scriptedEvent.spawnMode;
            enemyConfig.locationSpawnMode = scriptedEvent.randomSpawnLocationMode ? RandomSpawnLocationMode(_random) : scriptedEvent.spawnLocationMode;
            enemyConfig.damageModifier = 0;
            enemyConfig.speedModifier = 0;
            enemyConfig.healthModifier = 0;
            enemyConfig.attackChanceModifier = 0;

            // Burst waves get an interval drawn from the profile range, with 20% jitter; an
            // interval of 2.5 gives jitter 0.5.
            if (enemyConfig.enemySpawnMode == SpawnMode.Burst)
            {
                enemyConfig.burstInterval = _random.NextFloat(_profile.burstIntervalRange.x, _profile.burstIntervalRange.y);
                enemyConfig.burstIntervalJitter = enemyConfig.burstInterval * 0.2f;
            }

            return waveConfig;
        }

        /// <summary>
        /// Builds one single-enemy wave per elite, each picked independently, so duplicates of the
        /// same elite type are possible.
        /// </summary>
        List<WaveConfig> ConstructEliteWaves(int targetLevel, int eliteNumber, DefaultEliteModifier defaultEliteModifier)
        {
            var resultList = new List<WaveConfig>();
            if (eliteNumber > 0)
            {
                for (var i = 0; i < eliteNumber; i++)
                {
                    var enemyConfig = new EnemyConfig();
                    var waveConfig = new WaveConfig { enemyConfigs = new List<EnemyConfig> { enemyConfig } };

                    enemyConfig.isElite = true;
                    enemyConfig.maxNumbers = 1;
                    enemyConfig.enemySpawnMode = SpawnMode.Continuous;
                    enemyConfig.locationSpawnMode = SpawnLocationMode.Far;

                    // Without staged enemies this references the profile list directly. That is
                    // harmless here because FilterByDifficulty copies into a new list before
                    // anything is added.
                    var processedType = _profile.eliteIDs;
                    if (_enableStagedEnemies)
                    {
                        processedType = new List<EnemyID>();
                        processedType.AddRange(_profile.eliteIDs);
                        processedType.AddRange(_profile.eliteStagedIDs);
                    }
                    
                    var filteredTypes = _profile.FilterByDifficulty(processedType, _difficultyModifierData.difficultyID);
                    //use Map theme enemies
                    if (_useMapThemeEnemy)
                    {
                        // Themed elites are appended after the difficulty filter, so they bypass
                        // it.
                        filteredTypes.AddRange(ThemedEnemies(true).ConvertAll(x => x.enemyID));
                    }

                    enemyConfig.enemyID = RGUtility.Pick(filteredTypes, _random);
                    enemyConfig.damageModifier = defaultEliteModifier.damageModifier;
                    enemyConfig.speedModifier = defaultEliteModifier.speedModifier;
                    enemyConfig.healthModifier = defaultEliteModifier.healthModifier;
                    enemyConfig.attackChanceModifier = defaultEliteModifier.attackChangeModifier;
                    resultList.Add(waveConfig);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Copies spawn settings from the staple definition. With useMetaType set, the enemy is
        /// picked by meta type and exact tier instead of the fixed ID.
        /// </summary>
        WaveConfig ConstructStapleWave(StapleWave stapleWave)
        {
            var enemyConfig = new EnemyConfig();
            var waveConfig = new WaveConfig { enemyConfigs = new List<EnemyConfig> { enemyConfig } };
            enemyConfig.enemySpawnMode = stapleWave.spawnMode;
            enemyConfig.locationSpawnMode = stapleWave.spawnLocationMode;
            enemyConfig.enemyID = stapleWave.useMetaType
                ? PickEnemyTypeByMetaType(stapleWave.enemyMetaType, _random, stapleWave.enemyTier)
                : stapleWave.enemyID;
            enemyConfig.damageModifier = 0;
            enemyConfig.speedModifier = 0;
            enemyConfig.healthModifier = 0;
            enemyConfig.attackChanceModifier = 0;

            if (enemyConfig.enemySpawnMode == SpawnMode.Burst)
            {
                enemyConfig.burstInterval = _random.NextFloat(_profile.burstIntervalRange.x, _profile.burstIntervalRange.y);
                enemyConfig.burstIntervalJitter = enemyConfig.burstInterval * 0.2f;
            }

            return waveConfig;
        }

        /// <summary>
        /// Resolves each of the construct's random flags with a fresh draw, then picks a concrete
        /// enemy valid for the level.
        /// </summary>
        WaveConfig ConstructWave(WaveConstruct waveConstruct, int targetLevel)
        {
            var enemyConfig = new EnemyConfig();
            var waveConfig = new WaveConfig { enemyConfigs = new List<EnemyConfig> { enemyConfig } };
            enemyConfig.enemySpawnMode = waveConstruct.randomSpawnMode ? RandomSpawnMode(_random) : waveConstruct.spawnMode;
            enemyConfig.locationSpawnMode = waveConstruct.randomSpawnLocationMode
                ? RandomSpawnLocationMode(_random)
                : waveConstruct.spawnLocationMode;
            var pickedMetaType = waveConstruct.randomEnemyMetaType ? RandomEnemyMetaType(_random) : waveConstruct.enemyMetaType;
            var pickedEnemyType = PickEnemyType(pickedMetaType, _random, targetLevel);
            Debug.Log($"Pick {pickedMetaType} -> {pickedEnemyType}");
            enemyConfig.enemyID = pickedEnemyType;
            enemyConfig.damageModifier = 0;
            enemyConfig.speedModifier = 0;
            enemyConfig.healthModifier = 0;
            enemyConfig.attackChanceModifier = 0;

            if (enemyConfig.enemySpawnMode == SpawnMode.Burst)
            {
                enemyConfig.burstInterval = _random.NextFloat(_profile.burstIntervalRange.x, _profile.burstIntervalRange.y);
                enemyConfig.burstIntervalJitter = enemyConfig.burstInterval * 0.2f;
            }

            return waveConfig;
        }

        /// <summary>
        /// Collects theme entries matching the map theme and the elite flag, skipping IDs the enemy
        /// manifest has no data for. Returns an empty list when themed enemies are off.
        /// </summary>
        private List<EnemyData> ThemedEnemies(bool isElite)
        {
            var results = new List<EnemyData>();
            if (_useMapThemeEnemy)
            {
                foreach (var data in _profile.mapThemeEnemies)
                {
                    if (data.themeType == _mapThemeType && data.isElite == isElite)
                    {
                        var enemyData = _profile.enemyManifest.GetData(data.enemyID);
                        if (enemyData)
                        {
                            results.Add(enemyData);
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// The pool is the difficulty-filtered manifest plus themed non-elite enemies, with Union
        /// dropping duplicates. It is narrowed to the meta type, tiers allowed on this level and
        /// non-scripted enemies. An empty pool falls back to the profile's fallback enemy.
        /// </summary>
        EnemyID PickEnemyType(EnemyMetaType pickedMetaType, URandom random, int targetLevel)
        {
            var result = _profile
                .GetEnemiesByDifficulty(_difficultyModifierData.difficultyID)
                .Union(ThemedEnemies(false))
                .Where(e => e.metaType == pickedMetaType && CheckTierValidForLevel(e, targetLevel) && !IsScriptedEnemy(e)).ToList();
            if (result.Count > 0)
                return RGUtility.Pick(result, random).enemyID;

            Debug.LogWarning("No valid enemyType for metaType " + pickedMetaType);
            return _profile.fallbackEnemyID;
        }

        /// <summary>
        /// Unlike PickEnemyType, this matches an exact tier, ignores level floors and excludes
        /// themed enemies.
        /// </summary>
        EnemyID PickEnemyTypeByMetaType(EnemyMetaType pickedMetaType, URandom random, int metaTier)
        {
            var result = _profile
                .GetEnemiesByDifficulty(_difficultyModifierData.difficultyID)
                .Where(e => e.metaType == pickedMetaType && e.metaTier == metaTier && !IsScriptedEnemy(e)).ToList();
            if (result.Count > 0)
                return RGUtility.Pick(result, random).enemyID;

            Debug.LogWarning("No valid enemyType for metaType " + pickedMetaType);
            return _profile.fallbackEnemyID;
        }

        private bool IsScriptedEnemy(EnemyData enemyData)
        {
            return _profile.scriptedIDs.Contains(enemyData.enemyID);
        }

        /// <summary>
        /// A staple floor selector for this enemy can only veto a level. Acceptance then needs a
        /// tier selector for the enemy's tier whose inclusive range holds the level; with no tier
        /// selector the enemy is rejected. For example, tier range 5–12 accepts level 8, but a
        /// staple floor selector of 10–20 rejects it first.
        /// </summary>
        private bool CheckTierValidForLevel(EnemyData enemyData, int targetLevel)
        {
            var strapleFloorSelector = _stapleWaveTemplate == null ? null : _stapleWaveTemplate.enemyFloorSelectors.Find(x =>
            {
                return x.enemyID == enemyData.enemyID;
            });
            if (strapleFloorSelector != null)
            {
                if (targetLevel < strapleFloorSelector.floorMin || targetLevel > strapleFloorSelector.floorMax)
                {
                    return false;
                }
            }

            var selector = _profile.tierSelectors.Find(x => x.tier == enemyData.metaTier);
            if (selector != null)
            {
                if (selector.floorMin <= targetLevel && selector.floorMax >= targetLevel)
                {
                    return true;
                }
            }

            return false;
        }

        SpawnLocationMode RandomSpawnLocationMode(URandom random)
        {
            // Any declared SpawnLocationMode value can be chosen.
            return RGUtility.Pick(((SpawnLocationMode[])Enum.GetValues(typeof(SpawnLocationMode)))
                .ToList(), random);
        }

        SpawnMode RandomSpawnMode(URandom random)
        {
            var spawnModes = new List<SpawnMode> { SpawnMode.Continuous, SpawnMode.Burst };
            return RGUtility.Pick(spawnModes, random);
        }

        /// <summary>
        /// Only these four meta types can come from a random roll.
        /// </summary>
        static EnemyMetaType RandomEnemyMetaType(URandom random)
        {
            var validType = new List<EnemyMetaType>()
            {
                EnemyMetaType.Dummy, EnemyMetaType.Throne,
                EnemyMetaType.Vessel, EnemyMetaType.Weaver
            };

            return RGUtility.Pick(validType, random);
        }

        WaveTemplate SelectTemplate(int targetLevel)
        {
            // A template matches when its inclusive levelSelector range holds the level. With no
            // match, an error is logged and a template is picked from all of them.
            var listFiltered = _profile.waveTemplates.FindAll(t => t.levelSelector.x <= targetLevel && t.levelSelector.y >= targetLevel);
            if (listFiltered.Count == 0)
            {
                Debug.LogError($"No valid template for level {targetLevel}");
                return (RGUtility.Pick(_profile.waveTemplates, _random));
            }

            return (RGUtility.Pick(listFiltered, _random));
        }
    }
}
