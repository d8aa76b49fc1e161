/*
 * Axis choice: None (0), then X, Y and Z.
 */
namespace NORDEVEX.UI
{
    public enum TypeAxis
    {
        None,
        X,
        Y,
        Z
    }
}
