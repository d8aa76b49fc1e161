using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The inventory cells a character starts the run with unlocked.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/InventoryMask")]
    public class InventoryMask : ScriptableObject
    {
        public List<Vector2Int> cells = new List<Vector2Int>();

        public int StartCellNumber => cells.Count;
    }
}
