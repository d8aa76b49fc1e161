/*
 * Resolves an ITooltip per item, locks it with an optional item and flag, gates the context menu
 * and drag start, and tracks the showing state.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX.UI
{
    public interface IInventoryTooltipManager
    {
        ITooltip ResolveTooltip(InventoryItemData itemData);
        void LockTooltip(GridPlacedItem placedItem = null, bool isLock = false);
        bool CanActivateContextMenu(GridPlacedItem placedItem);
        bool CanStartDrag { get; }
        bool IsShowingContextMenu { get; set; }
        bool IsLockTooltip { get; }
        bool IsShowingTooltip { get; set; }
    }
}
