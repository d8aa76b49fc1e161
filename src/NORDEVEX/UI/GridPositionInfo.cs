/*
 * A grid position plus the count of adjacent unlocked cells.
 */
using UnityEngine;

namespace NORDEVEX.UI
{
    public struct GridPositionInfo
    {
        public Vector2Int position;
        public int adjacentUnlockedCells;
    }
}
