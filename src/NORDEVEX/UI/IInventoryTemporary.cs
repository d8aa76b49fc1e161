/*
 * Contract for a temporary item area used by both shop and inventory code. Implementers hold
 * InstancedItems at indexed temporary positions with a current index, build and toggle grid cells,
 * test whether a position falls in range of a slot, create and remove items, and drive highlight
 * and tooltip state; the inventory members report the item being placed with its grid origin and
 * Dir.
 */
using NORDEVEX.FSM;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX.UI
{
	public interface IInventoryTemporary
	{
		IEnumerable<InstancedItem> AllInstancedItems();

		// Container position use relative position
		bool UseInventoryTemporaryPosition { get; }
		void CreateGridCell(InstancedItem item);
		Vector3 GridCellSize { get; }
		int DistanceFromInventory { get; }

		void SetNumberPosition(int value);
		List<PositionShop3DData> TemporaryPositionData { get; }

		int CurrentTemporaryPosition { get; set; }

		bool CheckInRangeInventoryTemporary(InstancedItem instancedItem, Vector3 position, out int positionIndex, out bool revertToOrigin);

		void ResetTransformPosition();
		void ClearAllPosition();

		// Shop
		bool HaveEmptyPosition { get; }
		bool HaveTemporaryWeapon { get; }
		bool HaveOtherTemporaryWeapon();

		void PlayItemErrorFeedback();

		int CreateItemAtTemporaryPosition(InstancedItem item, int index, Vector3 scale);

		/// <summary>
		/// A call that gives only item passes delayTime 0 and addMoney false.
		/// </summary>
		void RemoveItem(GameObject item, float delayTime = 0f, bool addMoney = false);

		void HandleOnExpansion();

		bool IsShowingTooltip { get; set; }
		InventoryItemData ItemData { get; set; }
		float TimeWaitBeforeTransitionScene { get; }
		void SetWeaponDissolve();
		bool CanHighlightTemporaryPosition { get; set; }
		/// <summary>
		/// An iterator implementation runs nothing until enumerated, for example by StartCoroutine.
		/// </summary>
		IEnumerator FlickerHighlight(float time);
		bool LockHighlight { get; set; }
		void EmitEnableHighlight();
		void EmitDisableHighlight();
		void EnableGridCell();
		void DisableGridCell();

		// Inventory
		GameObject GridPlaceItemPrefab { get; }
		GameObject CurrentGridPlaceItem { get; set; } // Currently setting item

		Dir Dir { get; }
		Vector2Int GridOrigin { get; }
		InstancedItem InstancedItem { get; }

		bool ContainsItemData(InventoryItemData itemData);
	}
}
