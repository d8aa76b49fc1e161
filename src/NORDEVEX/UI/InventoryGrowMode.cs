/*
 * Grow modes: None (0) or GrowFromMask (1).
 */
namespace NORDEVEX.UI
{
    public enum InventoryGrowMode
    {
        None,
        GrowFromMask
    }
}
