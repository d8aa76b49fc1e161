using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Marks an item on the temporary shelf beside the bag: the item and the grid cell, just
    /// outside the bag, that its tooltip and drag start from.
    /// </summary>
    public class UIInventoryTemporaryItem : MonoBehaviour
    {
        private InstancedItem _instancedItem;
        private Vector2Int _gridOrigin;

        public InstancedItem InstancedItem => _instancedItem;
        public Vector2Int GridOrigin => _gridOrigin;

        public void Setup(InstancedItem instancedItem, Vector2Int gridOrigin)
        {
            _instancedItem = instancedItem;
            _gridOrigin = gridOrigin;
        }
    }
}
