/*
 * Theme asset that lists candidate rules for nine room categories, with chance entries per rule
 * for each category. It also holds a struct that stores one filtered selection of those rules.
 * SetRule.GetDataByRollTheme reads a RollThemeData and, for each category that has candidates,
 * keeps the rules whose chance entry is above zero. It converts each kept rule to a
 * ThemeRuleTypeData carrying its rule and note. SetRule.Clone copies a selection list by list, so
 * the copy can be edited without touching the source.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    /// <summary>
    /// A value type: assigning a SetRule copies its list references, not the lists, so independent
    /// edits need Clone.
    /// </summary>
    [System.Serializable]
    public struct SetRule
    {
        public float chance;
        public List<ThemeRuleTypeData> wallRuleData;
        public List<ThemeRuleTypeData> wallDepthRuleData;
        public List<ThemeRuleTypeData> trapRuleData;
        public List<ThemeRuleTypeData> floorRuleData;
        public List<ThemeRuleTypeData> floorObstacleRuleData;
        public List<ThemeRuleTypeData> decorRuleData;
        public List<ThemeRuleTypeData> randomSpawnPropData;
        public List<ThemeRuleTypeData> environmentEffectData;
        public List<ThemeRuleTypeData> colorRuleData;

        /// <summary>
        /// Builds new lists for all nine categories, fills each with the elements' own Clone
        /// results and keeps chance as it is. Every list must be non-null, since foreach over a
        /// null list throws NullReferenceException.
        /// </summary>
        public SetRule Clone()
        {
            List<ThemeRuleTypeData> wallRuleData = new List<ThemeRuleTypeData>();
            foreach (var data in this.wallRuleData)
            {
                wallRuleData.Add(data.Clone());
            }

            List<ThemeRuleTypeData> wallDepthRuleData = new List<ThemeRuleTypeData>();
            foreach (var data in this.wallDepthRuleData)
            {
                wallDepthRuleData.Add(data.Clone());
            }

            List<ThemeRuleTypeData> trapRuleData = new List<ThemeRuleTypeData>();
            foreach (var data in this.trapRuleData)
            {
                trapRuleData.Add(data.Clone());
            }

            List<ThemeRuleTypeData> floorRuleData = new List<ThemeRuleTypeData>();
            foreach (var data in this.floorRuleData)
            {
                floorRuleData.Add(data.Clone());
            }

            List<ThemeRuleTypeData> floorObstacleRuleData = new List<ThemeRuleTypeData>();
            foreach (var data in this.floorObstacleRuleData)
            {
                floorObstacleRuleData.Add(data.Clone());
            }

            List<ThemeRuleTypeData> decorRuleData = new List<ThemeRuleTypeData>();
            foreach (var data in this.decorRuleData)
            {
                decorRuleData.Add(data.Clone());
            }

            List<ThemeRuleTypeData> randomSpawnPropData = new List<ThemeRuleTypeData>();
            foreach (var data in this.randomSpawnPropData)
            {
                randomSpawnPropData.Add(data.Clone());
            }

            List<ThemeRuleTypeData> environmentEffectData = new List<ThemeRuleTypeData>();
            foreach (var data in this.environmentEffectData)
            {
                environmentEffectData.Add(data.Clone());
            }

            List<ThemeRuleTypeData> colorRuleData = new List<ThemeRuleTypeData>();
            foreach (var data in this.colorRuleData)
            {
                colorRuleData.Add(data.Clone());
            }
            return new SetRule()
            {
                chance = chance,
                wallRuleData = wallRuleData,
                wallDepthRuleData = wallDepthRuleData,
                trapRuleData = trapRuleData,
                floorRuleData = floorRuleData,
                floorObstacleRuleData = floorObstacleRuleData,
                decorRuleData = decorRuleData,
                randomSpawnPropData = randomSpawnPropData,
                environmentEffectData = environmentEffectData,
                colorRuleData = colorRuleData,
            };
        }
        /// <summary>
        /// Overwrites categories on this instance only. Because SetRule is a struct, calling this
        /// on a value read out of a list or property changes a copy. Chances are only tested for
        /// being above zero; no random roll is made here.
        /// </summary>
        public void GetDataByRollTheme(RollThemeData rollThemeData)
        {
            // A null theme leaves every category as it was.
            if (rollThemeData != null)
            {
                // An empty candidate list skips the category, so its current list is kept rather
                // than cleared.
                if (rollThemeData.wallThemeRuleData.Count > 0)
                {
                    wallRuleData = new List<ThemeRuleTypeData>();
                    // Keeps candidates, in source order, whose rule has at least one chance entry
                    // with the same ruleType and a chance above zero. Example: candidates A, B, C
                    // with chances A 0.5 and B 0, and no entry for C, give [A].
                    List<ThemeRuleData> themeRulesData = rollThemeData.wallThemeRuleData.FindAll((ThemeRuleData x) =>
                    {
                        if (rollThemeData.wallRuleChance.FindIndex((data) => data.ruleType == x.rule && data.chance > 0) != -1) { return true; }
                        return false;
                    });

                    // A rule listed twice among the candidates stays listed twice in the result.
                    foreach (var rule in themeRulesData)
                    {
                        wallRuleData.Add(new ThemeRuleTypeData()
                        {
                            themeRuleType = rule.rule,
                            note = rule.note,
                        });
                    }
                }

                // Same filter for wall depth. Each category checks only its own chance list, so a
                // chance entered in wallRuleChance does not count here.
                if (rollThemeData.wallDepthThemeRuleData.Count > 0)
                {
                    wallDepthRuleData = new List<ThemeRuleTypeData>();
                    List<ThemeRuleData> themeRulesData = rollThemeData.wallDepthThemeRuleData.FindAll((ThemeRuleData x) =>
                    {
                        if (rollThemeData.wallDepthRuleChance.FindIndex((data) => data.ruleType == x.rule && data.chance > 0) != -1) { return true; }
                        return false;
                    });

                    foreach (var rule in themeRulesData)
                    {
                        wallDepthRuleData.Add(new ThemeRuleTypeData()
                        {
                            themeRuleType = rule.rule,
                            note = rule.note,
                        });
                    }
                }

                // Trap rules, filtered against trapRuleChance.
                if (rollThemeData.trapThemeRuleData.Count > 0)
                {
                    trapRuleData = new List<ThemeRuleTypeData>();
                    List<ThemeRuleData> themeRulesData = rollThemeData.trapThemeRuleData.FindAll((ThemeRuleData x) =>
                    {
                        if (rollThemeData.trapRuleChance.FindIndex((data) => data.ruleType == x.rule && data.chance > 0) != -1) { return true; }
                        return false;
                    });

                    foreach (var rule in themeRulesData)
                    {
                        trapRuleData.Add(new ThemeRuleTypeData()
                        {
                            themeRuleType = rule.rule,
                            note = rule.note,
                        });
                    }
                }

                // Floor rules; an empty floorRuleChance list drops every floor candidate.
                if (rollThemeData.floorThemeRuleData.Count > 0)
                {
                    floorRuleData = new List<ThemeRuleTypeData>();
                    List<ThemeRuleData> themeRulesData = rollThemeData.floorThemeRuleData.FindAll((ThemeRuleData x) =>
                    {
                        if (rollThemeData.floorRuleChance.FindIndex((data) => data.ruleType == x.rule && data.chance > 0) != -1) { return true; }
                        return false;
                    });

                    foreach (var rule in themeRulesData)
                    {
                        floorRuleData.Add(new ThemeRuleTypeData()
                        {
                            themeRuleType = rule.rule,
                            note = rule.note,
                        });
                    }
                }

                // Floor obstacle rules, with the same keep-if-chance-above-zero test.
                if (rollThemeData.floorObstacleThemeRuleData.Count > 0)
                {
                    floorObstacleRuleData = new List<ThemeRuleTypeData>();
                    List<ThemeRuleData> themeRulesData = rollThemeData.floorObstacleThemeRuleData.FindAll((ThemeRuleData x) =>
                    {
                        if (rollThemeData.floorObstacleRuleChance.FindIndex((data) => data.ruleType == x.rule && data.chance > 0) != -1) { return true; }
                        return false;
                    });

                    foreach (var rule in themeRulesData)
                    {
                        floorObstacleRuleData.Add(new ThemeRuleTypeData()
                        {
                            themeRuleType = rule.rule,
                            note = rule.note,
                        });
                    }
                }

                // Decor rules, filtered against decorRuleChance.
                if (rollThemeData.decorThemeRuleData.Count > 0)
                {
                    decorRuleData = new List<ThemeRuleTypeData>();
                    List<ThemeRuleData> themeRulesData = rollThemeData.decorThemeRuleData.FindAll((ThemeRuleData x) =>
                    {
                        if (rollThemeData.decorRuleChance.FindIndex((data) => data.ruleType == x.rule && data.chance > 0) != -1) { return true; }
                        return false;
                    });

                    foreach (var rule in themeRulesData)
                    {
                        decorRuleData.Add(new ThemeRuleTypeData()
                        {
                            themeRuleType = rule.rule,
                            note = rule.note,
                        });
                    }
                }

                // The remaining categories have their own element types. Each exposes rule and
                // note, so they all reduce to the same ThemeRuleTypeData.
                if (rollThemeData.randomSpawnPropData.Count > 0)
                {
                    randomSpawnPropData = new List<ThemeRuleTypeData>();
                    List<RandomSpawnPropData> themeRulesData = rollThemeData.randomSpawnPropData.FindAll((RandomSpawnPropData x) =>
                    {
                        if (rollThemeData.randomSpawnPropChance.FindIndex((data) => data.ruleType == x.rule && data.chance > 0) != -1) { return true; }
                        return false;
                    });

                    foreach (var rule in themeRulesData)
                    {
                        randomSpawnPropData.Add(new ThemeRuleTypeData()
                        {
                            themeRuleType = rule.rule,
                            note = rule.note,
                        });
                    }
                }

                // Environment effects are matched by rule against environmentEffectChance; no
                // other fields of the effect data are carried over.
                if (rollThemeData.environmentEffectData.Count > 0)
                {
                    environmentEffectData = new List<ThemeRuleTypeData>();
                    List<EnvironmentEffectData> themeRulesData = rollThemeData.environmentEffectData.FindAll((EnvironmentEffectData x) =>
                    {
                        if (rollThemeData.environmentEffectChance.FindIndex((data) => data.ruleType == x.rule && data.chance > 0) != -1) { return true; }
                        return false;
                    });

                    foreach (var rule in themeRulesData)
                    {
                        environmentEffectData.Add(new ThemeRuleTypeData()
                        {
                            themeRuleType = rule.rule,
                            note = rule.note,
                        });
                    }
                }

                // Color themes: as in the other categories, only rule and note survive the
                // conversion.
                if (rollThemeData.colorThemeData.Count > 0)
                {
                    colorRuleData = new List<ThemeRuleTypeData>();
                    List<ColorThemeData> themeRulesData = rollThemeData.colorThemeData.FindAll((ColorThemeData x) =>
                    {
                        if (rollThemeData.colorRuleChance.FindIndex((data) => data.ruleType == x.rule && data.chance > 0) != -1) { return true; }
                        return false;
                    });

                    foreach (var rule in themeRulesData)
                    {
                        colorRuleData.Add(new ThemeRuleTypeData()
                        {
                            themeRuleType = rule.rule,
                            note = rule.note,
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Read by SetRule.GetDataByRollTheme. Each chance list pairs with the rule list of the same
    /// category by matching ruleType to rule.
    /// </summary>
    [CreateAssetMenu(fileName = "RollThemeData", menuName = "Map Generator Graph /Roll Theme Data")]
    public class RollThemeData : ThemeData
    {
        [Header("Roll Rule By Set")]
        public bool useSetRule;
        /// <summary>
        /// Alternative rule selections, each with its own chance and nine category lists.
        /// </summary>
        public List<SetRule> setRule;

        /// <summary>
        /// GetDataByRollTheme only tests these for a chance above zero.
        /// </summary>
        [Header("Rule Chance")]
        public List<RuleChance> wallRuleChance;
        public List<RuleChance> wallDepthRuleChance;
        public List<RuleChance> trapRuleChance;
        public List<RuleChance> floorRuleChance;
        public List<RuleChance> floorObstacleRuleChance;
        public List<RuleChance> decorRuleChance;
        public List<RuleChance> randomSpawnPropChance;
        public List<RuleChance> environmentEffectChance;
        public List<RuleChance> colorRuleChance;

        /// <summary>
        /// Candidate rules per category. A rule with no chance entry in the matching list is never
        /// selected.
        /// </summary>
        [Header("Rule")]
        public List<ThemeRuleData> wallThemeRuleData;
        public List<ThemeRuleData> wallDepthThemeRuleData;
        public List<ThemeRuleData> trapThemeRuleData;
        public List<ThemeRuleData> floorThemeRuleData;
        public List<ThemeRuleData> floorObstacleThemeRuleData;
        public List<ThemeRuleData> decorThemeRuleData;
        public List<RandomSpawnPropData> randomSpawnPropData;
        public List<EnvironmentEffectData> environmentEffectData;
        public List<ColorThemeData> colorThemeData;
    }
}
