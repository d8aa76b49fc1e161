/*
 * Serializable data containers for trap counts, rooms placed along a side, random room bounds and
 * per-room position and size, with no logic. Each is a struct, so a copy taken from a list must be
 * written back to keep changes, though a copied RoomSideAroundData still shares its dataEachRoom
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    [Serializable]
    public struct NumberTrapData
    {
        public float chance;
        public TrapType trapType;
        public Vector2Int minMaxNumber;
    }

    [Serializable]
    public struct RoomSideAroundData
    {
        public Side side;
        public Vector2Int startPos;
        public Vector2Int endPos;
        public List<DataEachRoom> dataEachRoom;
    }

    [Serializable]
    public struct RoomSideRandomData
    {
        public Side side;
        public Vector2Int minSize;
        public Vector2Int maxSize;
        public Vector3Int minPosition;
        public Vector3Int maxPosition;
    }

    [Serializable]
    public struct DataEachRoom
    {
        public Vector3Int position;
        public Vector2Int size;
    }
}
