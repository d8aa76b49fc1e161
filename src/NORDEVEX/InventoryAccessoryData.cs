using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// An accessory (ring, amulet ...): an item that is not a weapon and is told apart by its type.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Accessory")]
    public class InventoryAccessoryData : InventoryItemData
    {
    }
}
