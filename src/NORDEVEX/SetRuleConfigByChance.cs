using System;
using System.Collections.Generic;
using NORDEVEX.DungeonGenerator;

namespace NORDEVEX
{
    /// <summary>
    /// The rule types that one category of a map type may take, each with its weight.
    /// </summary>
    [Serializable]
    public struct SetRuleConfigByChance<T> where T : RuleTypeData
    {
        [Serializable]
        public struct RuleData
        {
            public float chance;
            public T data;
        }

        public List<RuleData> ruleData;
    }
}
