/*
 * ScriptableObject pairing a theme type with a rule type. Its empty subclasses tag which rule
 * category an asset belongs to.
 */
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    [System.Serializable]
    public class RuleTypeData : ScriptableObject
    {
        public ThemeType themeType;
        public ThemeRuleType themeRuleType;

        /// <summary>
        /// Copies both fields into a new object. The result is always the base type, so cloning a
        /// subclass such as WallRuleTypeData returns a plain RuleTypeData.
        /// </summary>
        public RuleTypeData Clone()
        {
            return new RuleTypeData()
            {
                themeType = themeType,
                themeRuleType = themeRuleType,
            };
        }
    }

    /// <summary>
    /// Category markers with no members of their own; only their types differ.
    /// </summary>
    [System.Serializable]
    public class ColorRuleTypeData : RuleTypeData
    {

    }

    [System.Serializable]
    public class DecorRuleTypeData : RuleTypeData
    {

    }

    [System.Serializable]
    public class EnvironmentRuleTypeData : RuleTypeData
    {

    }

    [System.Serializable]
    public class FloorObstacleRuleTypeData : RuleTypeData
    {

    }

    [System.Serializable]
    public class FloorRuleTypeData : RuleTypeData
    {

    }

    [System.Serializable]
    public class RandomSpawnPropRuleTypeData : RuleTypeData
    {

    }

    [System.Serializable]
    public class TrapRuleTypeData : RuleTypeData
    {

    }

    [System.Serializable]
    public class WallDepthRuleTypeData : RuleTypeData
    {

    }

    [System.Serializable]
    public class WallRuleTypeData : RuleTypeData
    {

    }
}
