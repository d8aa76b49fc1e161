/*
 * Holds serializable interval placement data for decor: allowed height indexes, a start index, a
 * step and a size on the grid, and whether to also generate at the last index.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct PieceDecorIntervalWithConditionTypeData
    {
        public List<int> heightIndexNumbers;
        public Vector2Int startIndexPosition;
        public bool generateAtLastIndex;
        public Vector2Int step;
        public Vector2Int size;
    }    
}
