/*
 * Groups a list of decor prefab rules under an int setID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct PieceDecorPrefabDataSet
    {
        public int setID;
        public List<PieceDecorPrefabData> piecesDecorPrefabData;
    }
}
