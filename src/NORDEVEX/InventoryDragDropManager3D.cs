/*
 * Drags one item over a 3D inventory grid and settles where it ends up. StartedDragging records
 * the grid, item, direction and whether the mouse drives the drag. Each frame, Update turns the
 * item, moves the target origin from the pointer or the navigation input, and eases the item
 * toward that cell. StoppedDragging places the item in the grid, puts it on a temporary-shelf
 * position, buys it, or restores it. ClearDrag then resets the shared drag state and raises the
 * drag-end event. The services are resolved from the shared container on first use and cached.
 */
using System.Collections;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// The drag and drop of the 3D bag. A dragged item snaps from cell to cell under the pointer
    /// (or, on a gamepad or keyboard, where the navigation moves it), turns with the right button
    /// or the switch buttons, and is dropped: into the bag (a move, or a purchase for a shop
    /// offer), onto an empty temporary-shelf position, or back where it came from.
    /// </summary>
    public class InventoryDragDropManager3D : InventoryDragDropManager
    {
        /// <summary>
        /// Scale given to items created on a temporary-shelf position.
        /// </summary>
        [SerializeField] private Vector3 temporaryItemScale = Vector3.one;
        /// <summary>
        /// Multiplied by the unscaled frame time to get the lerp factor: at 20 and 0.016 s a frame,
        /// t is 0.32, so the item covers about a third of the remaining gap each frame.
        /// </summary>
        [SerializeField] private float followSpeed = 20f;

        private UIItemToolTip3D _itemToolTip3D;
        /// <summary>
        /// Fixed when the drag starts, so changing the control scheme mid-drag does not change how
        /// the target is found.
        /// </summary>
        private bool _isMouseDrag;
        /// <summary>
        /// True during the pause after a navigation step, so a held direction moves one cell per
        /// TimeDelayMovement instead of one per frame.
        /// </summary>
        private bool _isMoving;
        private IInventoryManager _inventoryManager;
        private IInventoryMovement _inventoryMovement;
        private IInventoryTemporary _inventoryTemporary;
        private ICursorManager _cursorManager;

        private IInventoryManager InventoryManager => _inventoryManager ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
        private IInventoryMovement InventoryMovement => _inventoryMovement ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
        private IInventoryTemporary InventoryTemporary => _inventoryTemporary ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
        private ICursorManager CursorManager => _cursorManager ??= CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();

        /// <summary>
        /// A bag item frees its cells while lifted; a shop or shelf item (itemToolTip3D set) was
        /// made for the drag and is not in the grid yet.
        /// </summary>
        public override void StartedDragging(InventoryGrid inventoryGrid, GridPlacedItem placedItem, UIItemToolTip3D itemToolTip3D = null)
        {
            _draggingGrid = inventoryGrid;
            _draggingItem = placedItem;
            _direction = placedItem.Direction;
            _itemToolTip3D = itemToolTip3D;
            _isMouseDrag = CursorManager.GameControlState == ControlState.Mouse;
            // The target starts at the item's own origin, so dropping without moving puts it back
            // where it was.
            _controllerCurrentGridOrigin = placedItem.GridOrigin;
            _mouseGridPositionOffset = Vector2Int.zero;

            if (itemToolTip3D == null)
            {
                // Frees the item's own cells, so it can be dropped onto a spot that overlaps where
                // it stood.
                inventoryGrid.UnlockGrid(placedItem);
                placedItem.IsDrag = true;
                placedItem.SetInteractability(false);
                if (_isMouseDrag && inventoryGrid.ConvertScreenPointToGridPosition(Input.mousePosition, out var cell) &&
                    placedItem.GetGridPositionList().Contains(cell))
                {
                    // Keeps the grabbed cell under the pointer: an item at origin (2,3) grabbed at
                    // (3,4) gives offset (1,1), and a pointer later over (5,5) targets origin
                    // (4,4). Shop and shelf items keep a zero offset.
                    _mouseGridPositionOffset = cell - placedItem.GridOrigin;
                }
            }

            if (_isMouseDrag)
            {
                // StoppedDragging shows the cursor again.
                Cursor.visible = false;
            }

            inventoryGrid.PlacementGhosting?.SetupDrag(Input.mousePosition);
            EmitOnDragStart(placedItem.transform.position);
        }

        public override void StopDrag(bool revert = false)
        {
            if (_draggingItem == null)
            {
                // Nothing is dragged, so a repeated call does nothing.
                return;
            }

            if (_itemToolTip3D != null)
            {
                // A shop or shelf drag is ended by the tooltip object it came from.
                _itemToolTip3D.StopDrag(revert);
            }
            else
            {
                var grid = _draggingItem.InventoryGrid;
                // Bag-item path: inside the grid and not a temporary item.
                StoppedDragging(grid, _draggingItem, revert, out _, out _, true, false);
                // The keys lifted the item: free the tooltip the highlighter locked then (the
                // mouse's button-up does it for a mouse drag) and highlight the cell again, as a
                // shop item's drop does.
                CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>().LockTooltip(null, false);
                grid.InventoryHighlighter.OnHighlightCell();
            }
        }

        /// <summary>
        /// purchased is true when the item now stands in the bag or on the shelf in place of the
        /// shop or shelf object it was dragged from; destroyTemp when a shelf item moved to another
        /// shelf position. Either way the caller removes the object it dragged from.
        /// </summary>
        public override void StoppedDragging(InventoryGrid sourceInventoryGrid, GridPlacedItem placedItem, bool revert,
            out bool purchased, out bool destroyTemp, bool isInsideGrid = true, bool isTempItem = false)
        {
            // The out values and the cursor are set before the early return, so they hold on every
            // path.
            purchased = false;
            destroyTemp = false;
            Cursor.visible = true;
            if (placedItem == null || sourceInventoryGrid == null)
            {
                ClearDrag();
                return;
            }

            if (_isMouseDrag)
            {
                // Reads the pointer once more so the drop uses the cell under it at release, not
                // the last frame's.
                UpdateTargetFromMouse(sourceInventoryGrid);
            }

            sourceInventoryGrid.PlacementGhosting?.FinishDrag();
            var origin = _controllerCurrentGridOrigin;
            var instancedItem = placedItem.InstancedItem;
            // A revert forces placeable to false, and through it onShelf too, so a reverted bag
            // item always reaches the restore branch.
            var placeable = !revert && sourceInventoryGrid.IsItemPlaceable(placedItem.ItemData, origin, _direction);
            var dropPoint = DropPoint(sourceInventoryGrid, origin);
            int positionIndex = -1;
            // The shelf is only checked when the grid cannot take the item, so a valid grid spot
            // always wins.
            var onShelf = !revert && !placeable && InventoryTemporary.CheckInRangeInventoryTemporary(instancedItem, dropPoint, out positionIndex, out _);

            if (isInsideGrid)
            {
                // A shelf drop also needs a free position; otherwise the item is restored.
                if (placeable || (onShelf && InventoryTemporary.HaveEmptyPosition))
                {
                    // The same InstancedItem is removed first, then placed at the new origin and
                    // direction or handed to the shelf.
                    sourceInventoryGrid.RemoveItem(placedItem);
                    if (placeable)
                        sourceInventoryGrid.PlaceItem(instancedItem, origin, _direction, false);
                    else
                        InventoryTemporary.CreateItemAtTemporaryPosition(instancedItem, positionIndex, temporaryItemScale);
                    InventoryManager.ProcessEquipWeapon(true);
                }
                else
                {
                    // Restore: the item's origin is unchanged, so relocking puts its cells back
                    // where they were.
                    sourceInventoryGrid.LockGrid(placedItem);
                    placedItem.IsDrag = false;
                    placedItem.SetInteractability(true);
                    sourceInventoryGrid.RefreshPlacedItem(placedItem);
                }
            }
            else
            {
                // Order decides the outcome: grid placement first, then a shelf item moving to
                // another shelf position (no price check), then a shop offer bought onto the
                // shelf. A shop offer placed in the grid must pass CheckCanPurchaseItem; a shelf
                // item need not.
                if (placeable && (isTempItem || InventoryManager.CheckCanPurchaseItem(instancedItem, true)))
                {
                    InventoryManager.PlaceItem(instancedItem, origin, _direction, true);
                    purchased = true;
                }
                else if (onShelf && isTempItem)
                {
                    destroyTemp = InventoryTemporary.CreateItemAtTemporaryPosition(instancedItem, positionIndex, temporaryItemScale) >= 0;
                }
                else if (onShelf && InventoryManager.CheckCanPurchaseItem(instancedItem, true))
                {
                    // purchased is set only when a shelf position index of 0 or more comes back.
                    purchased = InventoryTemporary.CreateItemAtTemporaryPosition(instancedItem, positionIndex, temporaryItemScale) >= 0;
                }

                // The dragged copy is destroyed on this path whatever the outcome.
                placedItem.DestroySelf();
            }

            // Raised for every drop with a grid and an item, a restore included.
            sourceInventoryGrid.EmitGridUpdated();
            ClearDrag();
        }

        protected override void Update()
        {
            if (_draggingItem == null)
            {
                return;
            }

            if (Input.GetMouseButtonDown(1) || InventoryMovement.Direction == SwitchDirection.Right)
            {
                // Right button or switch right turns one step forward.
                _direction = InventoryItemData.GetNextDir(_direction);
            }
            else if (InventoryMovement.Direction == SwitchDirection.Left)
            {
                // Three forward steps through the four directions make one step back.
                for (int i = 0; i < 3; i++) _direction = InventoryItemData.GetNextDir(_direction);
            }

            if (_isMouseDrag)
            {
                UpdateTargetFromMouse(_draggingGrid);
            }
            else
            {
                var navigation = Utilities.GetNavigationVector();
                if (navigation != Vector2Int.zero && !_isMoving)
                {
                    _controllerCurrentGridOrigin += navigation;
                    // The origin moves by one navigation vector, then further steps wait for the
                    // coroutine to clear _isMoving.
                    StartCoroutine(DelayMove(InventoryMovement.TimeDelayMovement));
                }
            }

            var rotationOffset = _draggingItem.ItemData.GetRotationOffset(_direction);
            // The rotation offset, scaled by cell size, shifts a turned item so its footprint
            // still starts at the target origin cell.
            var target = _draggingGrid.LocalPositionForCell(_controllerCurrentGridOrigin) +
                         new Vector3(rotationOffset.x, 0f, rotationOffset.y) * _draggingGrid.CellSize;
            // Unscaled time keeps the drag moving while the game's time scale is zero.
            var t = Time.unscaledDeltaTime * followSpeed;
            _draggingItem.transform.localPosition = Vector3.Lerp(_draggingItem.transform.localPosition, target, t);
            _draggingItem.transform.localRotation = Quaternion.Lerp(_draggingItem.transform.localRotation,
                Quaternion.Euler(0f, _draggingItem.ItemData.GetRotationAngle(_direction), 0f), t);
            _draggingGrid.PlacementGhosting?.UpdateGhosting(_direction);

            if (UIGetInputRewired.Instance.GetButtonDown("Back"))
            {
                // Back cancels any drag with a revert; Select only drops a drag made without the
                // mouse.
                StopDrag(true);
            }
            else if (!_isMouseDrag && UIGetInputRewired.Instance.GetButtonDown("Select"))
            {
                InventoryMovement.UsingKey = true;
                StopDrag(false);
            }
        }

        private void UpdateTargetFromMouse(InventoryGrid grid)
        {
            // With the pointer off the grid, the last target stays, so the item waits at its last
            // cell.
            if (grid.ConvertScreenPointToGridPosition(Input.mousePosition, out var cell))
            {
                _controllerCurrentGridOrigin = cell - _mouseGridPositionOffset;
            }
        }

        // Where the drop lands in the world: under the pointer, or at the target cell.
        private Vector3 DropPoint(InventoryGrid grid, Vector2Int origin)
        {
            // Mouse drops use the raycast hit; otherwise the world point of the target cell's
            // centre, half a cell in on x and z, or the world origin when the grid has no
            // container.
            if (_isMouseDrag && grid.RaycastScreenPointToWorldPoint(Input.mousePosition, out var hitPos))
            {
                return hitPos;
            }

            return grid.ItemContainerTransform != null
                ? grid.ItemContainerTransform.TransformPoint(grid.LocalPositionForCell(origin) + new Vector3(0.5f, 0f, 0.5f) * grid.CellSize)
                : Vector3.zero;
        }

        private void ClearDrag()
        {
            // The drag-end event fires only when an item was being dragged, so a second clear
            // raises nothing.
            var wasDragging = _draggingItem != null;
            _draggingGrid = null;
            _draggingItem = null;
            _itemToolTip3D = null;
            if (wasDragging)
            {
                EmitOnDragEnd();
            }
        }

        private IEnumerator DelayMove(float timeDelay)
        {
            _isMoving = true;
            // Real-time wait, so the step delay still runs out while time is scaled to zero.
            yield return new WaitForSecondsRealtime(timeDelay);
            _isMoving = false;
        }
    }
}
