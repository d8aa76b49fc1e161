/*
 * Serializable decor generation modes numbered by declaration order from Default (0), so
 * reordering changes the stored values.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum DecorGenerateType
    {
        Default,
        IntervalWithCondition,
        RandomByTileSize,
        RandomByPosition,
        Permanent,
        Time,
        ResultPosition,
        FreeRandom,
        InCenter,
        OutSideEachOffsetIndexType,
    }
}
