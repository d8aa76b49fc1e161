using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// placed is serialized with the piece and starts false.
    /// </summary>
    [Serializable]
    public struct FloorPiece
    {
        public PieceID pieceID;
        public GameObject piecePrefab;
        public GameObject entityPrefab;
        public Vector3Int size;
        public TransformData transformData;
        public bool placed;
    }
}
