/*
 * Pairs a level with its elite count.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct StapleEliteWave
    {
        public int level;
        public int eliteCount;
    }
}
