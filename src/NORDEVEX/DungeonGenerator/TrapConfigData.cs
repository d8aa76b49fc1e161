/*
 * Serializable trap setup keyed by a minimum level, holding a NumberTrapData list and an int
 * numberTrapType.
 */
using System;
using System.Collections.Generic;

namespace NORDEVEX.DungeonGenerator
{
    [Serializable]
    public struct TrapConfigData
    {
        public int minLevel;
        public List<GeneratorNode.NumberTrapData> numberTrapData;
        public int numberTrapType;
    }
}
