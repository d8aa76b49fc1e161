using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
	/// <summary>
	/// The temporary shelf beside the bag: a few positions where weapons wait outside the grid.
	/// Each position holds at most one item, shown as a temporary UIShopItem3D made from
	/// gridPlaceItemPrefab. While an item is picked up, CreateGridCell lays its shape out as
	/// highlighted cells on the empty positions, so they can be told apart as drop targets. The
	/// shelf sits distanceFromInventory cells from the bag's origin row, under its middle column.
	/// </summary>
	public class InventoryTemporaryPosition : MonoBehaviour, IInventoryTemporary
	{
		[SerializeField] private Transform container;
		[SerializeField] private List<Transform> positions = new List<Transform>();
		[SerializeField] private GameObject gridPlaceItemPrefab;
		[SerializeField] private GridSlotView3D gridCellPrefab;
		[SerializeField] private Vector3 gridCellSize = Vector3.one;
		[SerializeField] private int distanceFromInventory = -3;
		[SerializeField] private float rangeDrop = 1f;
		[SerializeField] private float timeWaitBeforeTransitionScene = 1f;
		[SerializeField] private float flickerInterval = 0.15f;

		private readonly List<PositionShop3DData> _temporaryPositionData = new List<PositionShop3DData>();
		private readonly Dictionary<int, List<GridSlotView3D>> _gridCells = new Dictionary<int, List<GridSlotView3D>>();
		private Vector3 _originLocalPosition;
		private int _currentTemporaryPosition;
		private bool _isShowingTooltip;
		private bool _canHighlightTemporaryPosition;
		private bool _lockHighlight;
		private InventoryItemData _itemData;
		private GameObject _currentGridPlaceItem;

		private IGameStateProvider _gameStateProvider;
		private IInventoryManager _inventoryManager;
		private ICharacterActor _characterActor;
		private ISoundPlayer _soundPlayer;

		public bool UseInventoryTemporaryPosition => GameStateProvider.GameConfig.useInventoryTemporaryPosition;
		public Vector3 GridCellSize => gridCellSize;
		public int DistanceFromInventory => distanceFromInventory;
		public List<PositionShop3DData> TemporaryPositionData => _temporaryPositionData;
		public bool HaveEmptyPosition => _temporaryPositionData.Any(x => x.item == null);
		public bool HaveTemporaryWeapon => _temporaryPositionData.Any(x => x.item != null);
		public float TimeWaitBeforeTransitionScene => timeWaitBeforeTransitionScene;
		public GameObject GridPlaceItemPrefab => gridPlaceItemPrefab;

		public int CurrentTemporaryPosition
		{
			get => _currentTemporaryPosition;
			set => _currentTemporaryPosition = Mathf.Clamp(value, 0, Mathf.Max(0, _temporaryPositionData.Count - 1));
		}

		public bool IsShowingTooltip { get => _isShowingTooltip; set => _isShowingTooltip = value; }
		public InventoryItemData ItemData { get => _itemData; set => _itemData = value; }
		public bool CanHighlightTemporaryPosition { get => _canHighlightTemporaryPosition; set => _canHighlightTemporaryPosition = value; }
		public bool LockHighlight { get => _lockHighlight; set => _lockHighlight = value; }
		public GameObject CurrentGridPlaceItem { get => _currentGridPlaceItem; set => _currentGridPlaceItem = value; }

		// The placement being made: a placed item of the bag, or an item on the shelf.
		public Dir Dir
		{
			get
			{
				if (CurrentPlacedItem != null) return CurrentPlacedItem.Direction;
				var item = CurrentShopItem;
				return item != null && item.InstancedItem != null ? ShelfDir(item.InstancedItem.ItemData) : Dir.Up;
			}
		}

		public Vector2Int GridOrigin
		{
			get
			{
				if (CurrentPlacedItem != null) return CurrentPlacedItem.GridOrigin;
				var temporaryItem = _currentGridPlaceItem != null ? _currentGridPlaceItem.GetComponentInChildren<UIInventoryTemporaryItem>() : null;
				return temporaryItem != null ? temporaryItem.GridOrigin : PositionGridOrigin(_currentTemporaryPosition);
			}
		}

		public InstancedItem InstancedItem
		{
			get
			{
				if (CurrentPlacedItem != null) return CurrentPlacedItem.InstancedItem;
				return CurrentShopItem != null ? CurrentShopItem.InstancedItem : null;
			}
		}

		private GridPlacedItem CurrentPlacedItem => _currentGridPlaceItem != null ? _currentGridPlaceItem.GetComponent<GridPlacedItem>() : null;
		private UIShopItem3D CurrentShopItem => _currentGridPlaceItem != null ? _currentGridPlaceItem.GetComponentInChildren<UIShopItem3D>() : null;

		private IGameStateProvider GameStateProvider => _gameStateProvider ??= CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
		private IInventoryManager InventoryManager => _inventoryManager ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();

		private InventoryGrid Grid
		{
			get
			{
				var gridObject = InventoryManager.CharacterInventoryGrid;
				return gridObject != null ? gridObject.GetComponent<InventoryGrid>() : null;
			}
		}

		private void Awake()
		{
			if (container == null) container = transform;
			_originLocalPosition = container.localPosition;
		}

		private void Start()
		{
			_characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
			_soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
			SetNumberPosition(GameStateProvider.GameConfig.numberTemporaryPosition);
			container.gameObject.SetActive(UseInventoryTemporaryPosition);
		}

		// Uses the first value positions; the others are hidden. Items already set are kept.
		public void SetNumberPosition(int value)
		{
			var count = Mathf.Clamp(value, 0, positions.Count);
			while (_temporaryPositionData.Count > count)
			{
				var last = _temporaryPositionData.Count - 1;
				if (_temporaryPositionData[last].item != null) Destroy(_temporaryPositionData[last].item);
				_temporaryPositionData.RemoveAt(last);
			}

			for (int i = _temporaryPositionData.Count; i < count; i++)
			{
				_temporaryPositionData.Add(new PositionShop3DData() { transform = positions[i], position = positions[i].localPosition, item = null });
			}

			for (int i = 0; i < positions.Count; i++)
			{
				positions[i].gameObject.SetActive(i < count);
			}
		}

		public IEnumerable<InstancedItem> AllInstancedItems()
		{
			foreach (var data in _temporaryPositionData)
			{
				var shopItem = data.item != null ? data.item.GetComponentInChildren<UIShopItem3D>() : null;
				if (shopItem != null && shopItem.InstancedItem != null) yield return shopItem.InstancedItem;
			}
		}

		public bool ContainsItemData(InventoryItemData itemData)
		{
			return AllInstancedItems().Any(x => x.ItemData == itemData);
		}

		public bool HaveOtherTemporaryWeapon()
		{
			return _temporaryPositionData.Any(x => x.item != null && x.item != _currentGridPlaceItem);
		}

		/// <summary>
		/// Lays the item's shape out, turned the way it lies on the shelf, as highlighted cells on
		/// every empty position, replacing the cells made before.
		/// </summary>
		public void CreateGridCell(InstancedItem item)
		{
			if (item == null || gridCellPrefab == null) return;

			var itemData = item.ItemData;
			var dir = ShelfDir(itemData);
			var size = itemData.GetGridSize(dir);
			var cells = itemData.GetGridPositionList(Vector2Int.zero, dir);
			for (int i = 0; i < _temporaryPositionData.Count; i++)
			{
				var data = _temporaryPositionData[i];
				if (data.item != null) continue;

				RGUtility.ClearChildren(data.transform, true);
				var views = new List<GridSlotView3D>();
				var index = i;
				new Grid<GridSlot>(size.x, size.y, (grid, x, y) =>
				{
					if (!cells.Contains(new Vector2Int(x, y))) return null;

					var view = Instantiate(gridCellPrefab, data.transform);
					view.name = string.Format("TemporaryCell_{0}_{1}", x, y);
					view.IsTempItem = true;
					view.InventoryIndex = index;
					var slot = new GridSlot(grid, x, y, view, false, gridCellSize.x);
					view.ConnectGrid(cells);
					view.SetState(SlotState.TemporaryHighlight);
					views.Add(view);
					return slot;
				});
				_gridCells[i] = views;
			}
		}

		public void EnableGridCell()
		{
			SetGridCellActive(true);
		}

		public void DisableGridCell()
		{
			SetGridCellActive(false);
		}

		public void EmitEnableHighlight()
		{
			if (_lockHighlight) return;

			foreach (var pair in _gridCells)
			{
				foreach (var view in pair.Value.Where(x => x != null))
				{
					if (pair.Key == _currentTemporaryPosition) view.Highlight();
					else view.Unhighlight();
				}
			}
		}

		public void EmitDisableHighlight()
		{
			if (_lockHighlight) return;

			foreach (var view in _gridCells.Values.SelectMany(x => x).Where(x => x != null))
			{
				view.Unhighlight();
			}
		}

		public IEnumerator FlickerHighlight(float time)
		{
			var lockHighlight = _lockHighlight;
			_lockHighlight = false;
			var elapsed = 0f;
			var on = true;
			while (elapsed < time)
			{
				if (on) EmitEnableHighlight();
				else EmitDisableHighlight();
				on = !on;
				yield return new WaitForSecondsRealtime(flickerInterval);
				elapsed += flickerInterval;
			}

			EmitDisableHighlight();
			_lockHighlight = lockHighlight;
		}

		/// <summary>
		/// The drop lands on the nearest position within rangeDrop of it. Only weapons go on the
		/// shelf, and only on an empty position or the one the item already holds (which sends it
		/// back). revertToOrigin is true when the drop is on the shelf but can't be taken there.
		/// </summary>
		public bool CheckInRangeInventoryTemporary(InstancedItem instancedItem, Vector3 position, out int positionIndex, out bool revertToOrigin)
		{
			positionIndex = -1;
			revertToOrigin = false;
			if (!UseInventoryTemporaryPosition || instancedItem == null) return false;

			var nearest = float.MaxValue;
			for (int i = 0; i < _temporaryPositionData.Count; i++)
			{
				var offset = _temporaryPositionData[i].transform.position - position;
				offset.y = 0f;
				var distance = offset.magnitude;
				if (distance <= rangeDrop && distance < nearest)
				{
					nearest = distance;
					positionIndex = i;
				}
			}

			if (positionIndex < 0) return false;

			var item = _temporaryPositionData[positionIndex].item;
			if (!(instancedItem.ItemData is InventoryWeaponData) || item != null)
			{
				revertToOrigin = true;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Puts the item on position index, or on the first empty position when index is out of
		/// range or taken; returns the position used, or -1 when the shelf is full.
		/// </summary>
		public int CreateItemAtTemporaryPosition(InstancedItem item, int index, Vector3 scale)
		{
			if (index < 0 || index >= _temporaryPositionData.Count || _temporaryPositionData[index].item != null)
			{
				index = _temporaryPositionData.FindIndex(x => x.item == null);
			}

			if (index < 0) return -1;

			var data = _temporaryPositionData[index];
			RGUtility.ClearChildren(data.transform, true);
			_gridCells.Remove(index);

			var itemObject = Instantiate(gridPlaceItemPrefab, data.transform);
			itemObject.name = "Temporary_" + item.ItemData.name;
			itemObject.transform.localPosition = Vector3.zero;
			var temporaryItem = itemObject.GetComponent<UIInventoryTemporaryItem>();
			if (temporaryItem == null) temporaryItem = itemObject.AddComponent<UIInventoryTemporaryItem>();
			temporaryItem.Setup(item, PositionGridOrigin(index));
			itemObject.GetComponentInChildren<UIShopItem3D>().SetItem(item, scale, true);

			data.item = itemObject;
			_temporaryPositionData[index] = data;
			_currentTemporaryPosition = index;
			return index;
		}

		/// <summary>
		/// Takes the item off the shelf if it stands there, then destroys it after delayTime.
		/// addMoney sells it: its sell price is added to the gold.
		/// </summary>
		public void RemoveItem(GameObject item, float delayTime = 0f, bool addMoney = false)
		{
			if (item == null) return;

			var index = _temporaryPositionData.FindIndex(x => x.item == item || (x.item != null && item.transform.IsChildOf(x.item.transform)));
			if (index >= 0)
			{
				var data = _temporaryPositionData[index];
				item = data.item;
				data.item = null;
				_temporaryPositionData[index] = data;
			}

			if (addMoney)
			{
				var shopItem = item.GetComponentInChildren<UIShopItem3D>();
				if (shopItem != null && shopItem.InstancedItem != null)
				{
					_characterActor.AddGold(InventoryManager.GetSellPrice(shopItem.InstancedItem), true);
				}
			}

			if (_currentGridPlaceItem == item) _currentGridPlaceItem = null;
			_isShowingTooltip = false;
			Destroy(item, delayTime);
		}

		// Every position loses its item and its cells.
		public void ClearAllPosition()
		{
			for (int i = 0; i < _temporaryPositionData.Count; i++)
			{
				var data = _temporaryPositionData[i];
				RGUtility.ClearChildren(data.transform, true);
				data.item = null;
				_temporaryPositionData[i] = data;
			}

			_gridCells.Clear();
			_currentGridPlaceItem = null;
			_isShowingTooltip = false;
			_lockHighlight = false;
		}

		public void PlayItemErrorFeedback()
		{
			var data = _currentTemporaryPosition < _temporaryPositionData.Count ? _temporaryPositionData[_currentTemporaryPosition] : default;
			var shopItem = data.item != null ? data.item.GetComponentInChildren<UIShopItem3D>() : null;
			if (shopItem != null) shopItem.PlayErrorFeedback();
			_soundPlayer.PlayUISound(GameSoundID.UI_Error_Small_1);
		}

		// The temporary weapons shrink away over the wait before the next floor.
		public void SetWeaponDissolve()
		{
			foreach (var data in _temporaryPositionData.Where(x => x.item != null))
			{
				data.item.transform.DOScale(Vector3.zero, timeWaitBeforeTransitionScene).SetEase(Ease.InBack).SetUpdate(true);
			}
		}

		public void ResetTransformPosition()
		{
			container.localPosition = _originLocalPosition;
			for (int i = 0; i < _temporaryPositionData.Count; i++)
			{
				_temporaryPositionData[i].transform.localPosition = _temporaryPositionData[i].position;
			}

			RefreshItemOrigins();
		}

		// After the bag grew, the shelf follows its middle column and stays at the same row.
		public void HandleOnExpansion()
		{
			var grid = Grid;
			if (!UseInventoryTemporaryPosition || grid == null || grid.ItemContainerTransform == null) return;

			var local = new Vector3(grid.GridWidth * grid.CellSize * 0.5f, 0f, distanceFromInventory * grid.CellSize);
			var target = grid.ItemContainerTransform.TransformPoint(local);
			container.position = new Vector3(target.x, container.position.y, target.z);
			RefreshItemOrigins();
		}

		private void RefreshItemOrigins()
		{
			for (int i = 0; i < _temporaryPositionData.Count; i++)
			{
				var temporaryItem = _temporaryPositionData[i].item != null ? _temporaryPositionData[i].item.GetComponent<UIInventoryTemporaryItem>() : null;
				if (temporaryItem != null) temporaryItem.Setup(temporaryItem.InstancedItem, PositionGridOrigin(i));
			}
		}

		// The bag cell under the position: a cell outside the grid, just below it.
		private Vector2Int PositionGridOrigin(int index)
		{
			var grid = Grid;
			if (grid == null || grid.ItemContainerTransform == null || index < 0 || index >= _temporaryPositionData.Count)
			{
				return new Vector2Int(grid != null ? grid.GridWidth / 2 : 0, distanceFromInventory);
			}

			var local = grid.ItemContainerTransform.InverseTransformPoint(_temporaryPositionData[index].transform.position);
			return new Vector2Int(Mathf.FloorToInt(local.x / grid.CellSize), Mathf.FloorToInt(local.z / grid.CellSize));
		}

		private void SetGridCellActive(bool active)
		{
			foreach (var view in _gridCells.Values.SelectMany(x => x).Where(x => x != null))
			{
				view.gameObject.SetActive(active);
			}
		}

		// Items taller than wide, or square, lie turned Right on the shelf; wider ones Up.
		private static Dir ShelfDir(InventoryItemData itemData)
		{
			return itemData.height >= itemData.width ? Dir.Right : Dir.Up;
		}
	}
}
