/*
 * Names UI regions 0 to 18 in declared order, with five trailing aliases such as Contextual for
 * ContextMenu. NONE is 11, not 0, so an unset Region holds Inventory.
 */
namespace NORDEVEX
{
    public enum Region
    {
        Inventory,
        Shop,
        Roll,
        NextFloor,
        ContextMenu,
        DragDrop,
        InventoryTemporary,
        StatPanel,
        Location,
        Equipment,
        Inventory_ButtonClickInstant,
        NONE,
        PlayerItem,
        ShopItem,
        Bag,
        RightSlot,
        TemporaryPosition,
        BuySection,
        NotUseInput,
        Contextual = ContextMenu,
        Drag = DragDrop,
        TemporaryInventory = InventoryTemporary,
        NextLevelSection = NextFloor,
        ButtonRerollSection = Roll
    }
}
