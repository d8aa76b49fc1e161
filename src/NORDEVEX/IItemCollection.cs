/*
 * Contract for a grid of placed items. It covers membership checks by instance or by data,
 * placement tests, placement that returns the PlacedItem, insert-position search, removal,
 * per-item lock and unlock, and animation start and end. reportItemCountUpdated defaults to true.
 */
using System.Collections.Generic;

using UnityEngine;

namespace NORDEVEX
{
	public interface IItemCollection
	{
		bool ContainsItem(InstancedItem instancedItem);
		bool ContainsItemData(InventoryItemData itemData);
		IEnumerable<InstancedItem> AllInstancedItems();
		bool IsItemPlaceable(InventoryItemData itemData, Vector2Int placeObjectOrigin, Dir dir);
		PlacedItem PlaceItemWithResult(InstancedItem item, Vector2Int placeObjectOrigin, Dir dir, bool emit, bool reportItemCountUpdated = true);
		InsertPosition FindInsertPosition(InventoryItemData itemData);
		void RemoveItem(PlacedItem item);
		void StartAnimation();
		void EndAnimation(PlacedItem placedItem);
		void LockPlace(PlacedItem item);
		void UnlockPlace(PlacedItem item);
    }
}
