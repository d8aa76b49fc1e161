using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Every set of prefabs that a map has for one piece id (walls, doors, floor, decor ...).
    /// </summary>
    [Serializable]
    public struct PieceData
    {
        public PieceID pieceID;
        public List<PiecePrefabDataSet> piecePrefabDataSets;
        public List<PieceDecorPrefabDataSet> pieceDecorPrefabDataSets;
        /// <summary>
        /// Doors per room, read from the Doors piece.
        /// </summary>
        public int numbersDoor;
        /// <summary>
        /// Windows per room, read from the Windows piece.
        /// </summary>
        public int numberWindow;
        /// <summary>
        /// Wall rows that windows may take, read from the Windows piece.
        /// </summary>
        public Vector2Int heightRangeCondition;

        public bool HaveSet(int setID)
        {
            return (piecePrefabDataSets != null && piecePrefabDataSets.Exists(x => x.setID == setID)) ||
                   (pieceDecorPrefabDataSets != null && pieceDecorPrefabDataSets.Exists(x => x.setID == setID));
        }

        /// <summary>
        /// The set with this id, else the first set, else an empty set.
        /// </summary>
        public PiecePrefabDataSet GetPiecePrefabDataSet(int setID)
        {
            if (piecePrefabDataSets != null && piecePrefabDataSets.Count > 0)
            {
                var index = piecePrefabDataSets.FindIndex(x => x.setID == setID);
                return piecePrefabDataSets[index >= 0 ? index : 0];
            }

            return new PiecePrefabDataSet { setID = setID, piecesPrefabData = new List<PiecePrefabData>() };
        }

        /// <summary>
        /// The decor set with this id, else the first decor set, else an empty set.
        /// </summary>
        public PieceDecorPrefabDataSet GetPieceDecorPrefabDataSet(int setID)
        {
            if (pieceDecorPrefabDataSets != null && pieceDecorPrefabDataSets.Count > 0)
            {
                var index = pieceDecorPrefabDataSets.FindIndex(x => x.setID == setID);
                return pieceDecorPrefabDataSets[index >= 0 ? index : 0];
            }

            return new PieceDecorPrefabDataSet { setID = setID, piecesDecorPrefabData = new List<PieceDecorPrefabData>() };
        }
    }
}
