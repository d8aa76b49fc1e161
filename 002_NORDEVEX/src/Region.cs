namespace NORDEVEX
{
    /// <summary>
    /// UI areas that input and focus can be in. Serialized by value, so append new members rather
    /// than insert.
    /// </summary>
    public enum Region
    {
        Inventory,
        Shop,
        Roll,
        NextFloor,
        ContextMenu,
        DragDrop,
        InventoryTemporary,
        StatPanel
    }
}
