using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The pieces of one room style for MapGenerator V1: a piece list by id, the weighted set ids
    /// and the chance that a light of each importance stays on.
    /// </summary>
    public class MapPiecesData : ScriptableObject
    {
        public string mapName;
        public List<DataSetChance> setChanceData;
        public List<PieceData> piecesData;
        public List<LightImportanceInfo> lightImportanceInfos;

        public bool ContainSetData(int setID)
        {
            return piecesData != null && piecesData.Exists(x => x.HaveSet(setID));
        }

        public bool ContainID(PieceID pieceID)
        {
            return piecesData != null && piecesData.Exists(x => x.pieceID == pieceID);
        }

        /// <summary>
        /// An id the map lacks gives an empty piece, whose sets are empty.
        /// </summary>
        public PieceData GetPieceDataByID(PieceID pieceID)
        {
            if (piecesData == null) return new PieceData { pieceID = pieceID };
            var index = piecesData.FindIndex(x => x.pieceID == pieceID);
            return index >= 0 ? piecesData[index] : new PieceData { pieceID = pieceID };
        }
    }
}
