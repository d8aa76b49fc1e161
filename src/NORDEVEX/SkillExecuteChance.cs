/*
 * Serializable SkillData with a list of DValue<float> chance entries.
 */
using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    [Serializable]
    public struct SkillExecuteChance
    {
        public SkillData        data;
        public List<DValue<float>> chance;
    }
}
