/*
 * Decor positions; NoPlace, EdgesSide and Inside alias None, AlwayAtEdge and InRoom.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum DecorPlacePosition
    {
        None,
        AlwayAtEdge,
        InRoom,
        NoPlace = None,
        EdgesSide = AlwayAtEdge,
        Inside = InRoom,
    }
}
