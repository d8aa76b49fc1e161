/*
 * Groups piece prefab data under an int setID, plus a height count that its tooltip limits to
 * walls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [System.Serializable]
    public struct PiecePrefabDataSet
    {
        public int setID;
        public List<PiecePrefabData> piecesPrefabData;
        [Tooltip("Just Use For Wall")]
        public int numbersHeight;
    }    
}
