/*
 * Serializable pairing of a float chance with a TrapConfig.
 */
using System;

namespace NORDEVEX.DungeonGenerator
{
    [Serializable]
    public struct TrapConfigByChance
    {
        public float chance;
        public TrapConfig trapConfig;
    }
}
