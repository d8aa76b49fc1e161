using NORDEVEX.UI;

namespace NORDEVEX
{
    /// <summary>
    /// The armory table's grid: the 3D grid whose items are ArmoryPlaceItems, shown in their
    /// locked or unlocked look, with the armory highlighter.
    /// </summary>
    public class ArmoryShopGrid : SuperInventoryGrid
    {
        public IArmoryShopHighlighter ArmoryShopHighlighter => inventoryHighlighter as ArmoryShopHighlighter;

        public override void SetUpPlacedItem(GridPlacedItem placedItem)
        {
            if (placedItem is ArmoryPlaceItem armoryPlaceItem)
            {
                armoryPlaceItem.RefreshLockState();
            }
        }
    }
}
