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
        /// <summary>
        /// Footprint in tiles as (x across width, y across length, z up).
        /// </summary>
        public Vector3Int size;
        public TransformData transformData;
        public bool placed;
    }
}
