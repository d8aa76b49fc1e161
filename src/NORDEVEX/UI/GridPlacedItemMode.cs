/*
 * Placed-item display mode: Canvas (0) or ThreeD (1).
 */
using NORDEVEX.UI;

namespace NORDEVEX.UI
{
    public enum GridPlacedItemMode
    {
        Canvas,
        ThreeD
    }
}
