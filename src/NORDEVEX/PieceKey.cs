using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Key of a spawned piece in RoomData.activeObjects: its rounded grid position and its piece id.
    /// </summary>
    [Serializable]
    public struct PieceKey
    {
        public Vector3Int key;
        public PieceID piece;
    }
}
