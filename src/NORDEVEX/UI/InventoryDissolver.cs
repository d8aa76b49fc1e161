/*
 * Hands consumable items marked for a custom dissolve to the strategy registered for their item
 * ID. Other items are ignored, and a missing strategy only logs a warning.
 */
namespace NORDEVEX.UI
{
    using System.Collections.Generic;
    using UnityEngine;

    public class InventoryDissolver : MonoBehaviour, IInventoryDissolver
    {
        [SerializeField] private List<ItemDissolveStrategyInfo> dissolveStrategies;
        
        public void Dissolve(IItemCollection itemCollection, PlacedItem placedItem)
        {
            if (!placedItem.ItemData.isConsumable || !placedItem.ItemData.customConsumeDissolve) return;

            var index = dissolveStrategies.FindIndex(x => x.itemID == placedItem.ItemData.ItemID);
            if (index < 0)
            {
                Debug.LogWarning("No dissolve strategy!");
                return;
            }

            dissolveStrategies[index].dissolveStrategy.Dissolve(itemCollection, placedItem);
        }
    }
}
