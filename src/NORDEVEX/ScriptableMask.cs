using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The cells an item of irregular shape occupies within its width x height box.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/ScriptableMask")]
    public class ScriptableMask : ScriptableObject
    {
        public List<Vector2Int> cells = new List<Vector2Int>();

        public bool ContainsCell(int x, int y)
        {
            return cells.Contains(new Vector2Int(x, y));
        }
    }
}
