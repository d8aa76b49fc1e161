using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
	/// <summary>
	/// Keyboard and gamepad movement along the temporary shelf while it has the focus: left and
	/// right walk the positions, up goes back to the bag, Select picks the selected item up (the
	/// drag manager then carries it) and Back puts a carried item back on the shelf.
	/// </summary>
	public class InventoryTemporaryMovement : MonoBehaviour, IInventoryTemporaryMovement
	{
		private int _index;
		private bool _isMoving;
		private bool _isDragging;
		private bool _openContextMenu;
		private GameObject _itemSelected;
		private UIShopItem3D _shownItem;
		private Coroutine _delayMove;

		private IInventoryMovement _inventoryMovement;
		private IInventoryTemporary _inventoryTemporary;
		private IInventoryManager _inventoryManager;
		private ICursorManager _cursorManager;
		private IInventoryDragDropHandler _dragDropHandler;

		public GameObject ItemSelected { get => _itemSelected; set => _itemSelected = value; }
		public bool OpenContextMenu { get => _openContextMenu; set => _openContextMenu = value; }
		public bool IsDragging => _isDragging;

		private void Start()
		{
			_inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
			_inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
			_inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
			_cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
			_dragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
			_dragDropHandler.OnDragEnd += () => _isDragging = false;
		}

		private void Update()
		{
			if (_inventoryMovement.CurrentRegion != Region.TemporaryInventory || _cursorManager.GameControlState == ControlState.Mouse)
			{
				return;
			}

			if (_isDragging)
			{
				if (UIGetInputRewired.Instance.GetButtonDown("Back"))
				{
					PutBackToTemporary();
				}
				return;
			}

			if (_openContextMenu || _inventoryManager.InventoryState != InventoryState.ItemManagement)
			{
				return;
			}

			var navigation = Utilities.GetNavigationVector();
			if (navigation != Vector2Int.zero && !_isMoving)
			{
				if (navigation.x > 0) MoveNextIndex();
				else if (navigation.x < 0) MovePreviousIndex();
				else if (navigation.y > 0) MoveUp();
				else MoveDown();
				DelayMove(_inventoryMovement.TimeDelayMovement);
			}

			if (UIGetInputRewired.Instance.GetButtonDown("Select") && !_inventoryMovement.UsingKey && _itemSelected != null)
			{
				var toolTip = _itemSelected.GetComponentInChildren<UIItemToolTip3D>(true);
				if (toolTip != null && _inventoryManager.FindInsertPosition(toolTip.InstancedItem.ItemData) != null)
				{
					HideTooltip();
					_inventoryTemporary.CreateGridCell(toolTip.InstancedItem);
					_inventoryTemporary.EnableGridCell();
					toolTip.SetUpDrag();
					_isDragging = true;
				}
				else
				{
					_inventoryTemporary.PlayItemErrorFeedback();
				}
			}
		}

		public void MoveNextIndex()
		{
			MoveToIndex(_index + 1, _inventoryTemporary.TemporaryPositionData);
		}

		public void MovePreviousIndex()
		{
			MoveToIndex(_index - 1, _inventoryTemporary.TemporaryPositionData);
		}

		// The shelf is one row: moving down stays on it.
		public void MoveDown()
		{
			HighlightItemSelected();
		}

		// Back to the bag, on its bottom row under the shelf's middle.
		public void MoveUp()
		{
			HideTooltip();
			_inventoryTemporary.LockHighlight = false;
			_inventoryTemporary.EmitDisableHighlight();
			_itemSelected = null;

			var position = new Vector2Int(_inventoryMovement.GridSize.x / 2, 0);
			_inventoryMovement.SetCurrentRegionInventory(position);
			var grid = _inventoryManager.CharacterInventoryGrid.GetComponent<InventoryGrid>();
			grid.InventoryHighlighter.UpdateHighlightCell(position);
		}

		public void MoveToIndex(int index, List<PositionShop3DData> list)
		{
			if (list.Count == 0)
			{
				return;
			}

			_index = Mathf.Clamp(index, 0, list.Count - 1);
			HighlightItemSelected();
		}

		/// <summary>
		/// Highlights the current position and, when an item stands there, selects it and shows its
		/// tooltip (which the context menu then acts on).
		/// </summary>
		public void HighlightItemSelected()
		{
			var list = _inventoryTemporary.TemporaryPositionData;
			if (list.Count == 0)
			{
				return;
			}

			_index = Mathf.Clamp(_index, 0, list.Count - 1);
			_inventoryTemporary.CurrentTemporaryPosition = _index;
			_inventoryTemporary.LockHighlight = false;
			_inventoryTemporary.EmitEnableHighlight();
			_inventoryTemporary.LockHighlight = true;

			HideTooltip();
			_itemSelected = list[_index].item;
			if (_itemSelected == null)
			{
				return;
			}

			_inventoryTemporary.CurrentGridPlaceItem = _itemSelected;
			_shownItem = _itemSelected.GetComponentInChildren<UIShopItem3D>();
			if (_shownItem != null && _shownItem.InstancedItem != null)
			{
				_inventoryTemporary.ItemData = _shownItem.InstancedItem.ItemData;
				_inventoryTemporary.IsShowingTooltip = true;
				_shownItem.EmitOnInternalShowTooltip();
			}
		}

		public void DelayMove(float delayTime)
		{
			if (_delayMove != null) StopCoroutine(_delayMove);
			_delayMove = StartCoroutine(DelayMoveRoutine(delayTime));
		}

		/// <summary>
		/// A carried shelf item is dropped back where it came from; the shelf keeps the focus.
		/// </summary>
		public void PutBackToTemporary()
		{
			if (_dragDropHandler.IsDragging)
			{
				_dragDropHandler.StopDrag(true);
			}

			_isDragging = false;
			_inventoryMovement.CurrentRegion = Region.TemporaryInventory;
			HighlightItemSelected();
		}

		private void HideTooltip()
		{
			if (_shownItem != null)
			{
				_shownItem.EmitOnInternalHideTooltip();
				_shownItem = null;
			}
			_inventoryTemporary.IsShowingTooltip = false;
		}

		private IEnumerator DelayMoveRoutine(float delayTime)
		{
			_isMoving = true;
			yield return new WaitForSecondsRealtime(delayTime);
			_isMoving = false;
		}
	}
}
