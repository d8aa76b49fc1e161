/*
 * Shows where a dragged inventory item would land by keeping a non-interactive copy of it on the
 * grid. SetupDrag clones the drag source and records its original cell and direction.
 * UpdateGhosting is then called as the target or rotation changes, and it moves the copy to the
 * target cell, returns it to the original cell, or hides it. FinishDrag destroys the copy. The
 * drag handler is resolved lazily from the shared container and supplies the dragged item, its
 * direction and the target cell.
 */
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// The ghost of a dragged item: a copy of it, drawn with ghostMaterial and not clickable,
    /// standing in the bag where the item would land if dropped now. When the target can't take
    /// it, a bag item's ghost shows the place it returns to; an item from outside the grid (shop or
    /// temporary shelf) has no such place and its ghost is hidden.
    /// </summary>
    public class PlacementGhosting : MonoBehaviour, IPlacementGhosting
    {
        [SerializeField] private Material ghostMaterial;

        private GridPlacedItem _ghost;
        private GridPlacedItem _source;
        /// <summary>
        /// Captured in SetupDrag so UpdateGhosting can put the ghost back there when the target
        /// cell can't take the item.
        /// </summary>
        private Vector2Int _sourceOrigin;
        private Dir _sourceDirection;
        private bool _isItemOutsideGrid;
        private IInventoryDragDropHandler _dragDropHandler;

        public GridPlacedItem CurrentGhostingItem => _ghost;
        /// <summary>
        /// Set from outside. UpdateGhosting reads it to choose between showing the return position
        /// and hiding the ghost.
        /// </summary>
        public bool IsItemOutsideGrid { get => _isItemOutsideGrid; set => _isItemOutsideGrid = value; }

        private IInventoryDragDropHandler DragDropHandler => _dragDropHandler ??= CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();

        public void SetupDrag(Vector3 mousePos)
        {
            // Clearing first means a second SetupDrag without FinishDrag never leaves an old ghost
            // behind.
            FinishDrag();
            _source = DragDropHandler.CurrentDragItem;
            // An item with no grid gets no ghost. _ghost stays null, so UpdateGhosting returns at
            // once.
            if (_source == null || _source.InventoryGrid == null)
            {
                return;
            }

            _sourceOrigin = _source.GridOrigin;
            _sourceDirection = _source.Direction;
            _ghost = _source.InventoryGrid.InstantiateGridPlacedItem();
            _ghost.name = "Ghost_" + _source.ItemData.name;
            Place(_sourceOrigin, _sourceDirection);
            _ghost.SetInteractability(false);
            // Colliders are turned off so the copy takes no part in physics queries or pointer
            // hits.
            foreach (var collider in _ghost.GetComponentsInChildren<Collider>())
            {
                collider.enabled = false;
            }

            if (ghostMaterial != null)
            {
                foreach (var renderer in _ghost.GetComponentsInChildren<Renderer>())
                {
                    // Assigning sharedMaterial swaps the asset on each renderer without creating
                    // per-renderer material copies.
                    renderer.sharedMaterial = ghostMaterial;
                }
            }

            UpdateGhosting(DragDropHandler.Direction);
        }

        public void FinishDrag()
        {
            if (_ghost != null)
            {
                _ghost.DestroySelf();
            }

            _ghost = null;
            _source = null;
        }

        public void UpdateGhosting(Dir dir)
        {
            if (_ghost == null || _source == null)
            {
                return;
            }

            var grid = _source.InventoryGrid;
            var origin = DragDropHandler.ControllerCurrentGridOrigin;
            // The test uses the source's grid and item data with the handler's current target cell
            // and the passed direction.
            if (grid.IsItemPlaceable(_source.ItemData, origin, dir))
            {
                Place(origin, dir);
                _ghost.gameObject.SetActive(true);
            }
            else if (!_isItemOutsideGrid)
            {
                Place(_sourceOrigin, _sourceDirection);
                _ghost.gameObject.SetActive(true);
            }
            else
            {
                _ghost.gameObject.SetActive(false);
            }
        }

        private void Place(Vector2Int origin, Dir dir)
        {
            // The ItemData check means a copy that has never been set up always gets Setup, even
            // when its origin and direction already match.
            if (_ghost.GridOrigin == origin && _ghost.Direction == dir && _ghost.ItemData != null)
            {
                return;
            }

            var grid = _source.InventoryGrid;
            var rotationOffset = _source.ItemData.GetRotationOffset(dir);
            // The ghost's position is the cell's local position plus the item's rotation offset in
            // cells, mapped from grid x/y to local x/z and scaled by cell size. For example, an
            // offset of (1,0) with a CellSize of 0.5 moves the copy 0.5 along local x.
            var position = grid.LocalPositionForCell(origin) + new Vector3(rotationOffset.x, 0f, rotationOffset.y) * grid.CellSize;
            _ghost.Setup(_source.ItemData, _source.InstancedItem, grid, origin, position, dir);
        }
    }
}
