using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// One cell of an inventory grid: its coordinates, whether it is locked, the item covering it
    /// and the view that draws it. Every change is passed on to the view as a SlotState.
    /// </summary>
    public class GridSlot
    {
        private Grid<GridSlot> _grid;
        private int _x;
        private int _y;
        private bool _isLocked;
        private GridPlacedItem _placedItem;
        private readonly IGridSlotView _view;

        public GridSlot(Grid<GridSlot> grid, int x, int y, IGridSlotView view, bool locked, float cellSize)
        {
            _grid = grid;
            _x = x;
            _y = y;
            _isLocked = locked;
            _view = view;

            _view.Setup(this, cellSize);
            UpdateState();
        }

        public int X => _x;
        public int Y => _y;
        public Grid<GridSlot> Grid => _grid;
        public IGridSlotView View => _view;
        public Vector3[] WorldCorners => _view.WorldCorners;

        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                _isLocked = value;
                UpdateState();
            }
        }

        public bool HasPlacedItem => _placedItem != null;

        // Setting an item also links this cell's view to the item's other cells.
        public GridPlacedItem PlacedItem
        {
            get { return _placedItem; }
            set
            {
                _placedItem = value;
                UpdateState();
                if (_placedItem != null)
                {
                    _view.ConnectGrid(_placedItem.GetGridPositionList());
                }
            }
        }

        public void ClearPlacedItem()
        {
            _placedItem = null;
            _view.OnClearPlacedItem();
            UpdateState();
        }

        // Called when the grid is rebuilt (grown or loaded): the slot takes its new grid and
        // coordinates, and the view moves to them when refresh is set.
        public void UpdateGridData(Grid<GridSlot> grid, int x, int y, bool refresh)
        {
            _grid = grid;
            _x = x;
            _y = y;

            if (refresh)
            {
                _view.RefreshTransform();
                UpdateState();
            }
        }

        public void Dispose()
        {
            _view.Dispose();
        }

        private void UpdateState()
        {
            if (_isLocked)
            {
                _view.SetState(SlotState.Locked);
            }
            else if (_placedItem != null)
            {
                _view.SetState(SlotState.Used);
            }
            else
            {
                _view.SetState(SlotState.Free);
            }
        }
    }
}
