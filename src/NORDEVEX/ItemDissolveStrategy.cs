using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// How a consumable with customConsumeDissolve leaves the inventory; InventoryDissolver picks
    /// one by item ID.
    /// </summary>
    public abstract class ItemDissolveStrategy : ScriptableObject
    {
        public abstract void Dissolve(IItemCollection itemCollection, PlacedItem placedItem);
    }
}
