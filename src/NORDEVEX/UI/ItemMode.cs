namespace NORDEVEX.UI
{
    /// <summary>
    /// How a GridPlacedItem is shown: on a 2D canvas or as a model on the 3D grid.
    /// </summary>
    public enum ItemMode
    {
        Mode2D,
        Mode3D
    }
}
