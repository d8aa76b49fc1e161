using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// An item standing in an IItemCollection: its data, its instance and the cell of its origin.
    /// GridPlacedItem is the inventory grid's kind.
    /// </summary>
    public class PlacedItem : MonoBehaviour
    {
        protected InventoryItemData _itemData;
        protected InstancedItem _instancedItem;
        protected Vector2Int _gridOrigin;

        public InventoryItemData ItemData => _itemData;
        public InstancedItem InstancedItem => _instancedItem;

        public Vector2Int GridOrigin
        {
            get { return _gridOrigin; }
            set { _gridOrigin = value; }
        }
    }
}
