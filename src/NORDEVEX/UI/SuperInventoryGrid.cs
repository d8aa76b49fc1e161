using System.Collections.Generic;
using DG.Tweening;
using NORDEVEX.Collector;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The 3D inventory grid: slot views laid out on the x/z plane of the item container, placed
    /// items made from the placed-item prefab, and screen points picked by a ray from the view
    /// camera onto the container's plane. Cells listed in startUnlockedCells start unlocked and
    /// the others locked; with the list empty every cell starts unlocked.
    /// </summary>
    public class SuperInventoryGrid : InventoryGrid
    {
        [SerializeField]
        protected GameObject slotPrefab;
        [SerializeField]
        protected Transform itemContainerTransform;
        [SerializeField]
        protected Transform uiContainerTransform;
        [SerializeField]
        protected Camera viewCamera;
        [SerializeField]
        protected Camera canvasCamera;
        [SerializeField]
        protected InventoryHighlighter inventoryHighlighter;
        [SerializeField]
        protected ColorSchemeCollection colorScheme;
        [SerializeField]
        protected List<Vector2Int> startUnlockedCells = new List<Vector2Int>();

        protected IGameStateProvider _gameStateProvider;
        private IPlacementGhosting _placementGhosting;

        public override IInventoryHighlighter InventoryHighlighter => inventoryHighlighter;
        public override IPlacementGhosting PlacementGhosting => _placementGhosting ??= CoreLifetimeScope.SharedContainer.Resolve<IPlacementGhosting>();

        public override RectTransform ItemContainer => itemContainerTransform as RectTransform;
        public override Transform ItemContainerTransform => itemContainerTransform;
        public override Transform UIContainerTransform => uiContainerTransform;
        public override Camera ViewCamera => viewCamera != null ? viewCamera : Camera.main;
        public override Camera CanvasCamera => canvasCamera;

        public override void Initialization()
        {
            if (_initialized)
                return;

            base.Initialization();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _grid = new Grid<GridSlot>(gridWidth, gridHeight, InitializeSlot);
        }

        public GameObject InstantiateSlotUI()
        {
            return Instantiate(slotPrefab, backgroundContainerTransform != null ? backgroundContainerTransform : itemContainerTransform);
        }

        protected override GridSlot InitializeSlot(Grid<GridSlot> grid, int x, int y)
        {
            var slotObject = InstantiateSlotUI();
            slotObject.name = string.Format("Slot_{0}_{1}", x, y);

            var slotView = slotObject.GetComponent<GridSlotView3D>();
            slotView.eventUpdateHighlightCell += HandleSlotHighlighted;
            slotView.eventUnHighlightCell += HandleSlotUnhighlighted;

            var locked = startUnlockedCells.Count > 0 && !startUnlockedCells.Contains(new Vector2Int(x, y));
            return new GridSlot(grid, x, y, slotView, locked, cellSize);
        }

        private void HandleSlotHighlighted(Vector2Int gridPosition)
        {
            InventoryHighlighter?.UpdateHighlight(gridPosition);
        }

        private void HandleSlotUnhighlighted()
        {
            InventoryHighlighter?.Unhighlight();
        }

        public override bool IsPlayerInventory()
        {
            return inventoryType == InventoryGridType.PlayerInventory;
        }

        // Hits the plane of the item container (its up axis through its position).
        public override bool RaycastScreenPointToWorldPoint(Vector3 screenPt, out Vector3 hitPos)
        {
            hitPos = Vector3.zero;
            var camera = ViewCamera;
            if (camera == null || itemContainerTransform == null)
                return false;

            var plane = new Plane(itemContainerTransform.up, itemContainerTransform.position);
            var ray = camera.ScreenPointToRay(screenPt);
            if (plane.Raycast(ray, out var distance))
            {
                hitPos = ray.GetPoint(distance);
                return true;
            }

            return false;
        }

        // True whenever the ray hits the grid's plane, also outside the grid; callers check
        // Contains on the result.
        public override bool ConvertScreenPointToGridPosition(Vector3 screenPt, out Vector2Int gridPosition)
        {
            gridPosition = new Vector2Int(-1, -1);
            if (!RaycastScreenPointToWorldPoint(screenPt, out var hitPos))
                return false;

            var localPosition = itemContainerTransform.InverseTransformPoint(hitPos);
            gridPosition = new Vector2Int(Mathf.FloorToInt(localPosition.x / cellSize), Mathf.FloorToInt(localPosition.z / cellSize));
            return true;
        }

        // The first free spot, trying each cell in grid order and each direction at that cell.
        public override InsertPosition FindInsertPosition(InventoryItemData itemData)
        {
            var directions = new[] { Dir.Up, Dir.Left, Dir.Right, Dir.Down };
            foreach (var cell in _grid.AllCells())
            {
                foreach (var dir in directions)
                {
                    if (IsItemPlaceable(itemData, cell, dir))
                    {
                        return new InsertPosition() { position = cell, dir = dir };
                    }
                }
            }

            return null;
        }

        public override GridPlacedItem InstantiateGridPlacedItem()
        {
            return Instantiate(placedItemPrefab, itemContainerTransform);
        }

        /// <summary>
        /// Places the item when every cell it needs is inside the grid, unlocked and free, and
        /// returns it; otherwise returns null and changes nothing. emit raises OnGridUpdated;
        /// reportItemCountUpdated reports the new item counts of the player's inventory to the
        /// unlock conditions.
        /// </summary>
        public override PlacedItem PlaceItemWithResult(InstancedItem item, Vector2Int placeObjectOrigin, Dir dir, bool emit, bool reportItemCountUpdated = true)
        {
            if (!IsItemPlaceable(item.ItemData, placeObjectOrigin, dir))
                return null;

            var placedItem = InstantiateGridPlacedItem();
            placedItem.Setup(item.ItemData, item, this, placeObjectOrigin, ItemLocalPosition(item.ItemData, placeObjectOrigin, dir), dir);
            NameByOrigin(placedItem);
            _placedItems.Add(placedItem);

            ApplyTierColor(placedItem);
            foreach (var gridPosition in placedItem.GetGridPositionList())
            {
                _grid[gridPosition].PlacedItem = placedItem;
            }

            SetUpPlacedItem(placedItem);
            EmitGridItemPlaced(placedItem, placeObjectOrigin.x, placeObjectOrigin.y);

            if (reportItemCountUpdated && IsPlayerInventory())
            {
                var unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
                unlockStatusProvider.ProcessEvent(new CollectorEvent() { eventType = CollectorEventType.InventoryItemCount, value = _placedItems.Count });
                unlockStatusProvider.ProcessEvent(new CollectorEvent()
                {
                    eventType = CollectorEventType.SpecificItemCount,
                    itemID = item.ItemData.ItemID,
                    itemRarity = item.Rarity,
                    value = GetNumberOfItemsWithId(item.ItemData.ItemID)
                });
            }

            if (emit)
            {
                EmitGridUpdated();
            }

            return placedItem;
        }

        // Hook for grids that show their items differently.
        public virtual void SetUpPlacedItem(GridPlacedItem placedItem)
        {
        }

        // Moves the item back onto its origin and direction (after the grid grew), names it by the
        // new origin, and recolours its cells for its tier (after an upgrade).
        public override void RefreshPlacedItem(GridPlacedItem item)
        {
            item.transform.localPosition = ItemLocalPosition(item.ItemData, item.GridOrigin, item.Direction);
            item.transform.localRotation = Quaternion.Euler(0f, item.ItemData.GetRotationAngle(item.Direction), 0f);
            NameByOrigin(item);

            ApplyTierColor(item);
            foreach (var gridPosition in item.GetGridPositionList())
            {
                if (_grid.Contains(gridPosition) && _grid[gridPosition].PlacedItem == item)
                {
                    _grid[gridPosition].PlacedItem = item;
                }
            }
        }

        // The item's cells fade together to the given colours.
        public override Tween UpdateColorGrid(GridPlacedItem placedItem, float duration, Ease ease, Color color, Color colorInner)
        {
            var sequence = DOTween.Sequence();
            foreach (var gridPosition in placedItem.GetGridPositionList())
            {
                if (_grid.Contains(gridPosition))
                {
                    sequence.Join(_grid[gridPosition].View.SetCustomColorColor(color, colorInner, duration, ease));
                }
            }

            return sequence;
        }

        // Shows the item's cells as free while it is still placed, e.g. while it dissolves.
        public override void UpdateColorFreeGrid(GridPlacedItem placedItem)
        {
            foreach (var gridPosition in placedItem.GetGridPositionList())
            {
                if (_grid.Contains(gridPosition))
                {
                    _grid[gridPosition].View.OnClearPlacedItem();
                    _grid[gridPosition].View.SetState(SlotState.Free);
                }
            }
        }

        public override void ScaleInventoryGrid(float value)
        {
            transform.localScale = Vector3.one * value;
        }

        // "Item_Sword1_2_0": the kind and the origin cell, so two items of one kind are told apart.
        private static void NameByOrigin(GridPlacedItem item)
        {
            item.gameObject.name = $"Item_{item.ItemData.name}_{item.GridOrigin.x}_{item.GridOrigin.y}";
        }

        private Vector3 ItemLocalPosition(InventoryItemData itemData, Vector2Int gridOrigin, Dir dir)
        {
            var rotationOffset = itemData.GetRotationOffset(dir);
            return LocalPositionForCell(gridOrigin) + new Vector3(rotationOffset.x, 0f, rotationOffset.y) * cellSize;
        }

        private void ApplyTierColor(GridPlacedItem placedItem)
        {
            if (colorScheme == null)
                return;

            var tierColor = colorScheme.cellSchemes.colors.Find(x => x.tier == placedItem.InstancedItem.Rarity);
            if (tierColor == null)
                return;

            foreach (var gridPosition in placedItem.GetGridPositionList())
            {
                if (_grid.Contains(gridPosition))
                {
                    _grid[gridPosition].View.SetTierColor(tierColor);
                }
            }
        }
    }
}
