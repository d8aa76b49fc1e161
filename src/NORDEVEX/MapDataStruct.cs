/*
 * Serializable structs that make up the tree of weighted map settings. MapConfigByLevelSetData
 * wraps level data, MapConfigByLevel holds MapTypeSetData groups, and each group holds
 * MapTypeChance entries with a map type, theme, trap roll data and rule tables. The Clone methods
 * go down this tree: MapConfigByLevel clones each set, each set clones each chance, and a chance
 * deep-copies only its trap data. Once a MapTypeChance entry is rolled, GetSetRuleDataByLevel
 * turns its nine rule tables into a single SetRule with one picked entry per category.
 */
using System.Collections.Generic;
using NORDEVEX.DungeonGenerator;

namespace NORDEVEX
{
    /// <summary>
    /// Weighted choice among level config sets, rolled by MapDataManifest.GetMapTypeByLevel.
    /// </summary>
    [System.Serializable]
    public struct MapConfigByLevelSetData
    {
        /// <summary>
        /// Roll weight of this set; the manifest adds only weights above zero to its table.
        /// </summary>
        public float chance;
        public MapConfigByLevelData mapConfigByLevelData;

        /// <summary>
        /// Clone calls mapConfigByLevelData.Clone without a null check, so RollDataMapAllRun calls
        /// it only when that field is set and passes the struct through unchanged otherwise.
        /// </summary>
        public MapConfigByLevelSetData Clone()
        {
            return new MapConfigByLevelSetData()
            {
                chance              = chance,
                mapConfigByLevelData = mapConfigByLevelData.Clone(),
            };
        }
    }

    [System.Serializable]
    public struct MapTypeChance
    {
        /// <summary>
        /// Weight of this entry within its MapTypeSetData; zero or less means the manifest never
        /// picks it.
        /// </summary>
        public float    chance;
        public MapType  mapType;
        public ThemeType themeType;
        /// <summary>
        /// Reference field that may be null; Clone keeps null as null and gives a set value its own
        /// copy.
        /// </summary>
        public RollTrapData rollTrapData;
        public SetRuleFloorObstacleConfig setRuleFloorObstacleConfig;
        public SetRuleFloorTrapConfig     setRuleFloorTrapConfig;
        public SetRuleMixedConfig         setRuleMixedConfig;
        public SetRuleRandomSpawnPropConfig setRuleRandomSpawnPropConfig;
        public SetRuleWallConfig          setRuleWallConfig;
        /// <summary>
        /// Each of these nine tables feeds one category list in GetSetRuleDataByLevel, which reads
        /// only the themeRuleType and name of the picked entry's data.
        /// </summary>
        public SetRuleConfigByChance<WallRuleTypeData>        wallRuleData;
        public SetRuleConfigByChance<WallDepthRuleTypeData>   wallDepthRuleData;
        public SetRuleConfigByChance<TrapRuleTypeData>        trapRuleData;
        public SetRuleConfigByChance<FloorRuleTypeData>       floorRuleData;
        public SetRuleConfigByChance<FloorObstacleRuleTypeData> floorObstacleRuleData;
        public SetRuleConfigByChance<DecorRuleTypeData>       decorRuleData;
        public SetRuleConfigByChance<RandomSpawnPropRuleTypeData> randomSpawnPropData;
        public SetRuleConfigByChance<EnvironmentRuleTypeData> environmentEffectData;
        public SetRuleConfigByChance<ColorRuleTypeData>       colorRuleData;

        /// <summary>
        /// Theme checks are true only for MapV2, matching the manifest, which reads themeType only
        /// for MapV2.
        /// </summary>
        public bool IsMapV2          => mapType == MapType.MapV2;
        public bool IsDefaultMap     => IsMapV2 && themeType == ThemeType.Default;
        public bool IsLibraryMap     => IsMapV2 && themeType == ThemeType.Library;

        /// <summary>
        /// The rule tables are copied by reference; their lists are shared with the source.
        /// </summary>
        public MapTypeChance Clone()
        {
            // Only rollTrapData goes through its own Clone; every other field is assigned directly
            // from the source.
            return new MapTypeChance()
            {
                chance                      = chance,
                mapType                     = mapType,
                themeType                   = themeType,
                rollTrapData                = rollTrapData != null ? rollTrapData.Clone() : null,
                setRuleFloorObstacleConfig  = setRuleFloorObstacleConfig,
                setRuleFloorTrapConfig      = setRuleFloorTrapConfig,
                setRuleMixedConfig          = setRuleMixedConfig,
                setRuleRandomSpawnPropConfig = setRuleRandomSpawnPropConfig,
                setRuleWallConfig           = setRuleWallConfig,
                wallRuleData                = wallRuleData,
                wallDepthRuleData           = wallDepthRuleData,
                trapRuleData                = trapRuleData,
                floorRuleData               = floorRuleData,
                floorObstacleRuleData       = floorObstacleRuleData,
                decorRuleData               = decorRuleData,
                randomSpawnPropData         = randomSpawnPropData,
                environmentEffectData       = environmentEffectData,
                colorRuleData               = colorRuleData,
            };
        }

        /// <summary>
        /// level is not used here; each category picks one entry uniformly, ignoring chance
        /// weights, and this always returns true.
        /// </summary>
        public bool GetSetRuleDataByLevel(int level, out List<SetRule> setRule)
        {
            // A fresh list is assigned first, so the out parameter is never null.
            setRule = new List<SetRule>();
            // The result holds a single SetRule with exactly one entry in each of the nine
            // category lists.
            var setRuleData = new SetRule();

            // Wall
            setRuleData.wallRuleData = new List<ThemeRuleTypeData>();
            // The null check comes before Count, so a missing table takes the fallback branch
            // instead of throwing.
            if (wallRuleData.ruleData != null && wallRuleData.ruleData.Count > 0)
            {
                // The upper bound of the int Random.Range is exclusive, so rnd always falls
                // between 0 and Count - 1.
                int rnd = UnityEngine.Random.Range(0, wallRuleData.ruleData.Count);
                // Both values come from the same index rnd, so the type and its note always
                // describe the same entry.
                setRuleData.wallRuleData.Add(new ThemeRuleTypeData
                {
                    themeRuleType = wallRuleData.ruleData[rnd].data.themeRuleType,
                    note          = wallRuleData.ruleData[rnd].data.name,
                });
            }
            else
            {
                // An empty or null table falls back to MayWall with the note "Null Data", so
                // downstream code never sees an empty category list.
                setRuleData.wallRuleData.Add(new ThemeRuleTypeData { themeRuleType = ThemeRuleType.MayWall, note = "Null Data" });
            }

            // WallDepth
            setRuleData.wallDepthRuleData = new List<ThemeRuleTypeData>();
            // With three wall-depth entries rnd is 0, 1 or 2, each about one third of the time,
            // whatever their chance values.
            if (wallDepthRuleData.ruleData != null && wallDepthRuleData.ruleData.Count > 0)
            {
                int rnd = UnityEngine.Random.Range(0, wallDepthRuleData.ruleData.Count);
                setRuleData.wallDepthRuleData.Add(new ThemeRuleTypeData
                {
                    themeRuleType = wallDepthRuleData.ruleData[rnd].data.themeRuleType,
                    note          = wallDepthRuleData.ruleData[rnd].data.name,
                });
            }
            else
            {
                // Every category uses the same MayWall fallback, not a value specific to that
                // category.
                setRuleData.wallDepthRuleData.Add(new ThemeRuleTypeData { themeRuleType = ThemeRuleType.MayWall, note = "Null Data" });
            }

            // Trap
            setRuleData.trapRuleData = new List<ThemeRuleTypeData>();
            // Trap rules are picked here, apart from the trap config that the manifest gets from
            // rollTrapData.
            if (trapRuleData.ruleData != null && trapRuleData.ruleData.Count > 0)
            {
                int rnd = UnityEngine.Random.Range(0, trapRuleData.ruleData.Count);
                setRuleData.trapRuleData.Add(new ThemeRuleTypeData
                {
                    themeRuleType = trapRuleData.ruleData[rnd].data.themeRuleType,
                    note          = trapRuleData.ruleData[rnd].data.name,
                });
            }
            else
            {
                setRuleData.trapRuleData.Add(new ThemeRuleTypeData { themeRuleType = ThemeRuleType.MayWall, note = "Null Data" });
            }

            // Floor
            setRuleData.floorRuleData = new List<ThemeRuleTypeData>();
            // Picks use the global UnityEngine.Random, not the seeded URandom the manifest makes,
            // so these choices do not follow that seed.
            if (floorRuleData.ruleData != null && floorRuleData.ruleData.Count > 0)
            {
                int rnd = UnityEngine.Random.Range(0, floorRuleData.ruleData.Count);
                setRuleData.floorRuleData.Add(new ThemeRuleTypeData
                {
                    themeRuleType = floorRuleData.ruleData[rnd].data.themeRuleType,
                    note          = floorRuleData.ruleData[rnd].data.name,
                });
            }
            else
            {
                setRuleData.floorRuleData.Add(new ThemeRuleTypeData { themeRuleType = ThemeRuleType.MayWall, note = "Null Data" });
            }

            // FloorObstacle
            setRuleData.floorObstacleRuleData = new List<ThemeRuleTypeData>();
            // The lists are filled in a fixed order, and only a non-empty table makes a
            // Random.Range call, so the global generator moves on once for each non-empty table.
            if (floorObstacleRuleData.ruleData != null && floorObstacleRuleData.ruleData.Count > 0)
            {
                int rnd = UnityEngine.Random.Range(0, floorObstacleRuleData.ruleData.Count);
                setRuleData.floorObstacleRuleData.Add(new ThemeRuleTypeData
                {
                    themeRuleType = floorObstacleRuleData.ruleData[rnd].data.themeRuleType,
                    note          = floorObstacleRuleData.ruleData[rnd].data.name,
                });
            }
            else
            {
                setRuleData.floorObstacleRuleData.Add(new ThemeRuleTypeData { themeRuleType = ThemeRuleType.MayWall, note = "Null Data" });
            }

            // Decor
            setRuleData.decorRuleData = new List<ThemeRuleTypeData>();
            // A single entry in a table is always picked, because Random.Range(0, 1) can only
            // return 0.
            if (decorRuleData.ruleData != null && decorRuleData.ruleData.Count > 0)
            {
                int rnd = UnityEngine.Random.Range(0, decorRuleData.ruleData.Count);
                setRuleData.decorRuleData.Add(new ThemeRuleTypeData
                {
                    themeRuleType = decorRuleData.ruleData[rnd].data.themeRuleType,
                    note          = decorRuleData.ruleData[rnd].data.name,
                });
            }
            else
            {
                setRuleData.decorRuleData.Add(new ThemeRuleTypeData { themeRuleType = ThemeRuleType.MayWall, note = "Null Data" });
            }

            // RandomSpawnProp
            setRuleData.randomSpawnPropData = new List<ThemeRuleTypeData>();
            // The fallback entry holds no data from the table, only the fixed type and note.
            if (randomSpawnPropData.ruleData != null && randomSpawnPropData.ruleData.Count > 0)
            {
                int rnd = UnityEngine.Random.Range(0, randomSpawnPropData.ruleData.Count);
                setRuleData.randomSpawnPropData.Add(new ThemeRuleTypeData
                {
                    themeRuleType = randomSpawnPropData.ruleData[rnd].data.themeRuleType,
                    note          = randomSpawnPropData.ruleData[rnd].data.name,
                });
            }
            else
            {
                setRuleData.randomSpawnPropData.Add(new ThemeRuleTypeData { themeRuleType = ThemeRuleType.MayWall, note = "Null Data" });
            }

            // EnvironmentEffect
            setRuleData.environmentEffectData = new List<ThemeRuleTypeData>();
            // Reading data.themeRuleType on the picked entry needs its data to be set. The table
            // check covers only the list, not its items.
            if (environmentEffectData.ruleData != null && environmentEffectData.ruleData.Count > 0)
            {
                int rnd = UnityEngine.Random.Range(0, environmentEffectData.ruleData.Count);
                setRuleData.environmentEffectData.Add(new ThemeRuleTypeData
                {
                    themeRuleType = environmentEffectData.ruleData[rnd].data.themeRuleType,
                    note          = environmentEffectData.ruleData[rnd].data.name,
                });
            }
            else
            {
                setRuleData.environmentEffectData.Add(new ThemeRuleTypeData { themeRuleType = ThemeRuleType.MayWall, note = "Null Data" });
            }

            // ColorRule
            setRuleData.colorRuleData = new List<ThemeRuleTypeData>();
            // The colour category follows the same pattern as the others: one uniform pick or the
            // MayWall fallback.
            if (colorRuleData.ruleData != null && colorRuleData.ruleData.Count > 0)
            {
                int rnd = UnityEngine.Random.Range(0, colorRuleData.ruleData.Count);
                setRuleData.colorRuleData.Add(new ThemeRuleTypeData
                {
                    themeRuleType = colorRuleData.ruleData[rnd].data.themeRuleType,
                    note          = colorRuleData.ruleData[rnd].data.name,
                });
            }
            else
            {
                setRuleData.colorRuleData.Add(new ThemeRuleTypeData { themeRuleType = ThemeRuleType.MayWall, note = "Null Data" });
            }

            // The list always holds this one SetRule; GetMapTypeByLevel clones each rule before
            // giving the list to its caller.
            setRule.Add(setRuleData);
            // Since the result is always true, the manifest always swaps its default empty list
            // for this one.
            return true;
        }
    }

    /// <summary>
    /// A weighted group of map type choices; a null mapTypeChance list makes Clone throw.
    /// </summary>
    [System.Serializable]
    public struct MapTypeSetData
    {
        /// <summary>
        /// Roll weight of this group inside a level range; the manifest skips groups at zero or
        /// below.
        /// </summary>
        public float chance;
        public List<MapTypeChance> mapTypeChance;

        public MapTypeSetData Clone()
        {
            // Each chance is cloned in turn, so every entry gets its own trap data while its rule
            // tables stay shared.
            var clonedList = new List<MapTypeChance>();
            foreach (var data in mapTypeChance)
                clonedList.Add(data.Clone());

            return new MapTypeSetData()
            {
                chance        = chance,
                mapTypeChance = clonedList,
            };
        }
    }

    [System.Serializable]
    public struct MapConfigByLevel
    {
        /// <summary>
        /// SortData orders entries by this value and ends each range one below the next entry's
        /// minLevel, so 10 followed by 30 gives 10–29.
        /// </summary>
        public int minLevel;
        public List<MapTypeSetData> mapTypeSet;

        /// <summary>
        /// A null mapTypeSet becomes an empty list in the copy, never null.
        /// </summary>
        public MapConfigByLevel Clone()
        {
            // The copy always gets its own list, so a change to it leaves the source's mapTypeSet
            // as it was.
            var clonedSet = new List<MapTypeSetData>();
            if (mapTypeSet != null)
                foreach (var data in mapTypeSet)
                    clonedSet.Add(data.Clone());

            // minLevel is copied as is; turning it into a range happens later, in SortData.
            return new MapConfigByLevel()
            {
                minLevel  = minLevel,
                mapTypeSet = clonedSet,
            };
        }
    }
}
