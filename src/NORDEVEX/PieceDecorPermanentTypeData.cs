/*
 * A serializable fixed decor slot: one height index and a width/length index offset.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct PieceDecorPermanentTypeData
    {
        public int heightIndexPosition;
        public Vector2Int offsetWidthLenghtIndex;
    }    
}
