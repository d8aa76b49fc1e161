using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The inventory highlighter on the armory grid. The armory shows items at their own size, so
    /// the scale the inventory passes is always one.
    /// </summary>
    public class ArmoryShopHighlighter : InventoryHighlighter, IArmoryShopHighlighter
    {
        void IArmoryShopHighlighter.Highlight(GridPlacedItem placedItem, bool isTempItem)
        {
            Highlight(placedItem, null, isTempItem);
        }

        void IArmoryShopHighlighter.CreateHighlight(Dir dir, Vector2Int gridOrigin, InventoryItemData itemData, Vector3 position, bool isTempItem)
        {
            CreateHighlight(dir, gridOrigin, itemData, position, Vector3.one, isTempItem);
        }

        void IArmoryShopHighlighter.Highlight(GridPlacedItem placedItem, Vector3 position, bool isTempItem)
        {
            Highlight(placedItem, position, Vector3.one, isTempItem);
        }
    }
}
