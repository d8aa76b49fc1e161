/*
 * Grid owner kind: PlayerInventory (0) or MerchantInventory (1).
 */
namespace NORDEVEX.UI
{
    public enum InventoryGridType
    {
        PlayerInventory,
        MerchantInventory
    }
}
