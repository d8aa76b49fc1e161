/*
 * Drag-and-drop contract. StartedDragging begins a drag of an item on a grid. StoppedDragging ends
 * it and reports purchase and temp-destroy outcomes through out flags. IsDragging, OnDragStart and
 * OnDragEnd expose the drag state.
 */
using System;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    public interface IInventoryDragDropHandler
    {
        void StartedDragging(InventoryGrid inventoryGrid,GridPlacedItem placedItem, UIItemToolTip3D itemToolTip3D = null);
        void StoppedDragging(InventoryGrid sourceInventoryGrid, GridPlacedItem placedItem, bool revert,
            out bool purchased, out bool destroyTemp, bool isInsideGrid = true, bool isTempItem = false);
        void StopDrag(bool revert = false);
        /// <summary>
        /// Returns the placement origin through an out parameter alongside its bool result.
        /// </summary>
        bool CheckTargetInventoryGrid(InventoryGrid targetInventoryGrid, GridPlacedItem placedItem, bool revert,
            out Vector2Int placedObjectOrigin, bool isInsideGrid = true);

        GridPlacedItem CurrentDragItem { get; }
        Vector2Int     ControllerCurrentGridOrigin { get; }
        Dir            Direction { get; }
        bool IsDragging { get; }
        event Action<Vector3> OnDragStart;
        event Action OnDragEnd;
    }
}
