/*
 * Spawn position patterns: None 0 and EdgeOfRoom 1, with NearEdgeMap a second name for 1.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum PositionSpawnPattern
    {
        None,
        EdgeOfRoom,
        NearEdgeMap = EdgeOfRoom
    }
}
