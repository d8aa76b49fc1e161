/*
 * Highlight contract for the armory grid. It highlights items or cells, moves the highlight by
 * screen point, grid position or placed item, and can lock and pin the highlight. It also hides
 * tooltips.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    public interface IArmoryShopHighlighter
    {
        /// <summary>
        /// isTempItem defaults to false here, but the position overload requires it explicitly.
        /// </summary>
        void Highlight(GridPlacedItem placedItem, bool isTempItem = false);
        void CreateHighlight(Dir dir, Vector2Int gridOrigin, InventoryItemData itemData, Vector3 position, bool isTempItem = false);
        void Highlight(GridPlacedItem placedItem, Vector3 position, bool isTempItem);
        void Unhighlight();
        /// <summary>
        /// Three UpdateHighlight overloads accept screen, grid or item input.
        /// </summary>
        void UpdateHighlight(Vector2 screenPoint);
        void UpdateHighlight(Vector2Int gridPosition);
        void UpdateHighlight(GridPlacedItem gridPlacedItem);
        GridPlacedItem CurrentHighlightedItem { get; }
        bool UseCustomHighlightColor { get; set; }
        void RefreshHighlight();
        void LockHighlight(GridPlacedItem placedItem);
        void LockHighlight(bool lockHighlight);
        void UnlockHighlight();
        void Pin(GridPlacedItem placedItem);
        void UnPin();
        void UpdateHighlightCell(Vector2Int gridPosition);
        void ActiveHideTooltip(GridPlacedItem placedItem);
        void UnHighlightObject();
        void OnHighlightCell();
        GameObject HighlightCellObject { get; }
    }
}
