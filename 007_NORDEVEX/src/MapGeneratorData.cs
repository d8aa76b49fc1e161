using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The per-room grid data. This struct is copied on read, so a changed PositionData must be
    /// written back to its dictionary. The lists and dictionaries inside are shared references.
    /// </summary>
    [Serializable]
    public struct RoomData
    {
        public Dictionary<Vector3, PositionData> positionData;
        public Dictionary<Vector3, PositionData> decorRandomInsideRoomPositionData;
        public List<Vector3> listPositionRandomInRoom;
        public List<Vector3> listPositionHavePlacedMajorPiece;
        public Dictionary<PieceKey, GameObject> activeObjects;
    }

    [Serializable]
    public struct RoomSizeData
    {
        public PlacePosition side;
        public Vector2Int roomSize;
    }
    
    /// <summary>
    /// A grid cell's content. It holds at most one blocking major piece, any number of minor
    /// pieces, and one floor tile.
    /// </summary>
    [Serializable]
    public struct PositionData
    {
        public MajorPiece majorPiece;
        public List<MinorPiece> minorPieces;
        public FloorPiece floorPiece;
    }

    [Serializable]
    public struct MajorPiece
    {
        public PieceID pieceID;
        public GameObject piecePrefab;
        /// <summary>
        /// placed without a prefab marks a cell covered by a multi-tile piece. It blocks placement,
        /// but nothing spawns there.
        /// </summary>
        public bool placed;
        public PlacePosition side;
        public TransformData transformData;
        public PlaceOption placeOption;
        public List<DecorPlaceOptionType> decorPlaceOptionType;
    }

    [Serializable]
    public struct MinorPiece
    {
        public bool useInstanceMaterial;
        public PieceID pieceID;
        public GameObject piecePrefab;
        public TransformData transformData;
        public PlacePosition side;
        public DecorPlaceOption decorPlaceOption;
    }
    
    [Serializable]
    public struct FloorPiece
    {
        public PieceID pieceID;
        public GameObject piecePrefab;
        public GameObject entityPrefab;
        public bool placed;
        /// <summary>
        /// Footprint in tiles as (x across width, y across length, z up). Zero means a single cell.
        /// </summary>
        public Vector3Int size;
        public TransformData transformData;
    }

    [Serializable]
    public struct TransformData
    {
        public bool instanEntityAndObj;
        public bool avoidInstanCorrupt;
        /// <summary>
        /// Footprint in tiles, in grid axes. When converting to world units, y and z are swapped.
        /// </summary>
        public Vector3Int size;
        public Vector3 offsetPosition;
        public Vector3 offsetRotate;
        public Vector3 randomRotate;
        public Vector3 scale;
        public bool enemyAvoid;
        public bool avoidSpawnEnemy;
        
        public BlockShape blockShape;
    }
}
