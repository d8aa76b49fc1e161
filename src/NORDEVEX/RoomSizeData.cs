/*
 * Serializable room size in cells for one PlacePosition side.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct RoomSizeData
    {
        public PlacePosition   side;
        public Vector2Int roomSize;

    }
}
