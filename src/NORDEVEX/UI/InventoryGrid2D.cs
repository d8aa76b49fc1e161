namespace NORDEVEX.UI
{
    /// <summary>
    /// The canvas (2D) inventory grid: the base grid's behaviour drawn on a canvas. The management
    /// screen moves it into the level-up prompt while slots are picked.
    /// </summary>
    public class InventoryGrid2D : InventoryGrid
    {
    }
}
