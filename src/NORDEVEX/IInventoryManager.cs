/*
 * Contract for the inventory screen. It covers buying and placing items on Vector2Int grid cells
 * with a direction, converting screen positions to cells, pricing, button highlighting, tooltip
 * and context-menu flags, expansion, weapon equip processing and combining. OnInventoryState sits
 * beside the read-only InventoryState property.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
	public interface IInventoryManager
	{
        GameObject CharacterInventoryGrid { get; }

        InventoryState InventoryState { get; }

		bool PurchaseItem(InstancedItem item);
		/// <summary>
		/// canRemoveGold defaults to true; CheckEnoughPrice below takes a bare float price instead
		/// of an item.
		/// </summary>
		bool CheckCanPurchaseItem(InstancedItem item, bool canRemoveGold = true);
		bool CheckEnoughPrice(float buyPrice);
        InsertPosition FindInsertPosition(InventoryItemData itemData);
        void PlaceItem(InstancedItem item, Vector2Int placeObjectOrigin, Dir dir, bool emit);
        Vector2Int ScreenPositionToInventoryPosition(Vector2 screenPos);

        void HighlightBtnRoll(bool isHighlight);
        void HighlightBtnNextLevel(bool isHighlight);

		bool IsRollActive { get; }
		event Action OnInventoryState;
        /// <summary>
        /// Sell and buy prices come back as whole ints per item, while CheckEnoughPrice takes a
        /// float.
        /// </summary>
        int GetSellPrice(InstancedItem item);
        int GetBuyPrice(InstancedItem item);

		bool IsShowingTooltip { get; set; }
        bool IsShowingContextMenu { get; set; }
        IEnumerable<InstancedItem> AllInstancedItems();
        int AllCellUnLockInventory();
        void ExpandInventory(int slots);
        void ProcessEquipWeapon(bool validOnMainInventory);
		void SetStatFlicker(string id);

        List<Powerup> GetAllPowerUpOfItem(InstancedItem instancedItem);

        void EmitCombine();
        bool IsCanCombine(float numberCount, InstancedItem instancedItem);
	}
}
