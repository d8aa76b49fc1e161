using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Unity's serializer skips Dictionary fields, so these dictionaries are never saved in assets.
    /// This struct is copied on read, so a changed PositionData must be written back to its
    /// dictionary. The lists and dictionaries inside are shared references.
    /// </summary>
    [System.Serializable]
    public struct RoomData
    {
        /// <summary>
        /// Vector3 keys use exact float equality through Equals, so a position that is off by
        /// rounding misses the entry.
        /// </summary>
        public Dictionary<Vector3, PositionData> positionData;
        public Dictionary<Vector3, PositionData> decorRandomInsideRoomPositionData;

        public List<Vector3> listPositionHavePlacedMajorPiece;
        public List<Vector3> listPositionRandomInRoom;

        /// <summary>
        /// Maps a piece key to its live GameObject. Destroyed objects still remain as keys until
        /// they are removed.
        /// </summary>
        public Dictionary<PieceKey, GameObject> activeObjects;
    }
}
