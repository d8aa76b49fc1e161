/*
 * Same payload as TrapConfigData, but bounded by both minLevel and maxLevel; nothing here checks
 * that min does not exceed max.
 */
using System;
using System.Collections.Generic;
using NORDEVEX.DungeonGenerator.GeneratorNode;

namespace NORDEVEX.DungeonGenerator
{
    [Serializable]
    public struct TrapConfigDataSelector
    {
        public int minLevel;
        public int maxLevel;
        public List<NumberTrapData> numberTrapData;
        public int numberTrapType;
    }
}
