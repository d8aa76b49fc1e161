/*
 * Serializable extra-floor record: a floor number plus an integer start cell and size.
 */
using UnityEngine;

namespace NORDEVEX
{
    [System.Serializable]
    public struct AdditionFloorData
    {
        public int floorNumber;
        public Vector2Int startPosition;
        public Vector2Int size;
    }
}
