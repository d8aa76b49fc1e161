/*
 * Two entry points that take a GridPlacedItem: begin a combine and handle a click.
 */
using NORDEVEX.UI;

namespace NORDEVEX
{
    public interface IInventoryActionManager
    {
        void BeginCombineAction(GridPlacedItem placedItem);
        void HandlePlacedItemClick(GridPlacedItem placedItem);
    }
}
