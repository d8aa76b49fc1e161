/*
 * ScriptableObject asset that holds map settings per difficulty and rolls a map setup from them.
 * RollDataMapAllRun picks the difficulty entry, falling back to the lowest, and returns clones of
 * its level-config sets. GetMapTypeByLevel takes such a list and runs a chain of weighted rolls: a
 * set, then the level range that contains the level, then a map type set, then a map type. From
 * the rolled map type it reads set rules, a trap config and, for MapV2 only, a theme. SortData
 * turns the raw level entries into ranges for that search.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NORDEVEX.DungeonGenerator;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/MapDataManifest")]
    public class MapDataManifest : ScriptableObject
    {
        // ── Inspector ────────────────────────────────────────────────────────
        public List<MapConfigByDifficult> mapConfigByDifficult;

        // ── Public API ───────────────────────────────────────────────────────

        /// <summary>
        /// Rolls map configuration for the given level and populates the output fields.
        /// </summary>
        public void GetMapTypeByLevel(
            List<MapConfigByLevelSetData> mapConfigByLevelSetDataList,
            int level,
            out MapType mapType,
            out ThemeType themeType,
            out List<SetRule> setRule,
            out TrapConfig trapConfig)
        {
            // These defaults are what the caller gets when any stage has nothing to roll or no
            // level range yields a result.
            mapType   = MapType.MapV1;
            themeType = ThemeType.Default;
            setRule   = new List<SetRule>();
            trapConfig = null;

            // One random instance serves every roll made in this call.
            var random = URandom.CreateSeeded();

            // Step 1: Roll for MapConfigByLevelSetData
            var tableValuableMapConfigByLevel = new ChancefTable<MapConfigByLevelSetData>();
            foreach (var setData in mapConfigByLevelSetDataList)
            {
                // Entries with zero or negative chance never enter the table. If every entry is
                // skipped, CanRoll is false and the defaults are returned.
                if (setData.chance <= 0) continue;
                tableValuableMapConfigByLevel.AddRange(setData.chance, setData);
            }

            if (!tableValuableMapConfigByLevel.CanRoll) return;

            var mapConfigByLevelSetData = tableValuableMapConfigByLevel.RollWithinMaxRange(random);
            if (mapConfigByLevelSetData.mapConfigByLevelData == null) return;

            var sortedLevelConfigs = SortData(mapConfigByLevelSetData.mapConfigByLevelData.mapConfigByLevel);
            if (sortedLevelConfigs.Count == 0) return;

            // Step 2: Find matching level range
            foreach (var configByLevel in sortedLevelConfigs)
            {
                // The first matching range that rolls a map type wins.
                if (level < configByLevel.minLevel || level > configByLevel.maxLevel) continue;

                var tableValuableMapTypeSet = new ChancefTable<MapTypeSetData>();
                foreach (var typeSet in configByLevel.mapTypeSet)
                {
                    if (typeSet.chance <= 0) continue;
                    tableValuableMapTypeSet.AddRange(typeSet.chance, typeSet);
                }

                // Failing here or in the later checks moves on to the next range rather than
                // returning. With non-overlapping ranges from SortData, that usually ends the
                // search with defaults.
                if (!tableValuableMapTypeSet.CanRoll) continue;

                var mapTypeSetData = tableValuableMapTypeSet.RollWithinMaxRange(random);
                if (mapTypeSetData.mapTypeChance.Count <= 0) continue;

                // Step 3: Roll MapTypeChance
                var tableValuableMapTypeChance = new ChancefTable<MapTypeChance>();
                foreach (var chanceData in mapTypeSetData.mapTypeChance)
                {
                    if (chanceData.chance <= 0) continue;
                    tableValuableMapTypeChance.AddRange(chanceData.chance, chanceData);
                }

                if (!tableValuableMapTypeChance.CanRoll) continue;

                var mapTypeChanceData = tableValuableMapTypeChance.RollWithinMaxRange(random);
                // mapType is set before the rule and trap steps, so it holds even if those find
                // nothing.
                mapType = mapTypeChanceData.mapType;

                // Step 4: Get SetRule
                if (mapTypeChanceData.GetSetRuleDataByLevel(level, out var outSetRule))
                {
                    // Each rule is copied through Clone into a fresh list, which replaces the
                    // empty default list.
                    var clonedSetRule = new List<SetRule>();
                    foreach (var rule in outSetRule)
                        clonedSetRule.Add(rule.Clone());
                    setRule = clonedSetRule;
                }

                // Step 5: TrapConfig
                if (mapTypeChanceData.rollTrapData != null
                    && mapTypeChanceData.rollTrapData.trapConfigByChance != null
                    && mapTypeChanceData.rollTrapData.trapConfigByChance.Count > 0)
                {
                    // trapConfig stays null unless GetTrapConfig reports success.
                    if (mapTypeChanceData.rollTrapData.GetTrapConfig(out var outTrapConfig))
                        trapConfig = outTrapConfig;
                }

                // Step 6: ThemeType only matters for MapV2
                if (mapType == MapType.MapV2)
                    themeType = mapTypeChanceData.themeType;
                // Only the first range that gets this far contributes to the result.
                break;
            }
        }

        /// <summary>
        /// The level config sets of this difficulty (or the fallback one), cloned, so the run can
        /// hold and clear its own copy.
        /// </summary>
        public List<MapConfigByLevelSetData> RollDataMapAllRun(DifficultyID difficultyID)
        {
            var result = new List<MapConfigByLevelSetData>();
            // Returns an empty list when no difficulty entries exist or the chosen entry has no
            // set list.
            if (!GetMapConfigByDifficult(difficultyID, out var config) || config.mapConfigByLevelSet == null)
                return result;

            foreach (var setData in config.mapConfigByLevelSet)
                result.Add(setData.mapConfigByLevelData != null ? setData.Clone() : setData);

            return result;
        }

        /// <summary>
        /// Returns the map config matching the requested difficulty,
        /// falling back to the lowest difficulty entry.
        /// </summary>
        public bool GetMapConfigByDifficult(DifficultyID difficultyID, out MapConfigByDifficult result)
        {
            result = default;

            // An exact difficulty match wins. Otherwise the entry with the smallest difficultyID
            // is used. The method returns false only when the list is empty.
            int index = mapConfigByDifficult.FindIndex(x => x.difficultyID == difficultyID);
            if (index != -1)
            {
                result = mapConfigByDifficult[index];
                return true;
            }

            if (mapConfigByDifficult.Count > 0)
            {
                var sorted = mapConfigByDifficult.OrderBy(x => x.difficultyID).ToList();
                result = sorted[0];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts a raw list of <see cref="MapConfigByLevel"/> entries into
        /// resolved <see cref="MapConfigByLevelSelection"/> ranges.
        /// </summary>
        public List<MapConfigByLevelSelection> SortData(List<MapConfigByLevel> mapConfigByLevel)
        {
            var result = new List<MapConfigByLevelSelection>();

            // An empty input gives an empty list, which makes GetMapTypeByLevel return its
            // defaults.
            if (mapConfigByLevel.Count <= 0)
                return result;

            var sorted = mapConfigByLevel.OrderBy(x => x.minLevel).ToList();

            // A lone entry covers every level from 0 to int.MaxValue, whatever its own minLevel.
            if (sorted.Count == 1)
            {
                result.Add(new MapConfigByLevelSelection
                {
                    minLevel    = 0,
                    maxLevel    = int.MaxValue,
                    mapTypeSet  = sorted[0].mapTypeSet,
                });
                return result;
            }

            // Ranges are built from sorted minLevels only; input maxLevels are ignored. For
            // example, minLevels 1, 5 and 10 give 0..4, 5..9 and 10..int.MaxValue. The first range
            // always starts at 0 and the last is open-ended.
            for (int i = 0; i < sorted.Count; i++)
            {
                int minLevel = sorted[i].minLevel;
                int maxLevel = int.MaxValue;

                if (i == 0)
                {
                    minLevel = 0;
                    maxLevel = sorted[i + 1].minLevel - 1;
                }
                else if (i < sorted.Count - 1)
                {
                    maxLevel = sorted[i + 1].minLevel - 1;
                }

                result.Add(new MapConfigByLevelSelection
                {
                    minLevel   = minLevel,
                    maxLevel   = maxLevel,
                    mapTypeSet = sorted[i].mapTypeSet,
                });
            }

            return result;
        }
    }
}
