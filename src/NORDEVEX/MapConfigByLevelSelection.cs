/*
 * Serializable level range from minLevel to maxLevel with its MapTypeSetData list.
 */
using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    [Serializable]
    public struct MapConfigByLevelSelection
    {
        public int         minLevel;
        public int         maxLevel;
        public List<MapTypeSetData> mapTypeSet;
    }
}
