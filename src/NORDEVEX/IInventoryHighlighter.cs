/*
 * Mirrors IArmoryShopHighlighter, but adds scale parameters, ActiveContextMenu, pinning of a
 * second combine item and a color update for the pinned item.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    public interface IInventoryHighlighter
    {
        /// <summary>
        /// A nullable scale allows null here, while the position overload requires a scale.
        /// </summary>
        void Highlight(GridPlacedItem placedItem, Vector3? scale = null, bool isTempItem = false);
        void CreateHighlight(Dir dir, Vector2Int gridOrigin, InventoryItemData itemData, Vector3 position, Vector3 scale, bool isTempItem = false);
        void Highlight(GridPlacedItem placedItem, Vector3 position, Vector3 scale, bool isTempItem);
        void Unhighlight();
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
        void ActiveContextMenu(bool isActive);
        GameObject HighlightCellObject { get; }
        /// <summary>
        /// Pairs with ClearAnotherPlaceItemCombine, which takes no argument.
        /// </summary>
        void PinAnotherPlaceItemCombine(GridPlacedItem placedItem);
        void ClearAnotherPlaceItemCombine();
        /// <summary>
        /// Takes a float t and an optional revert flag that defaults to false.
        /// </summary>
        void UpdateColorPinnedPlacedItem(float t, bool revert = false);
    }
}
