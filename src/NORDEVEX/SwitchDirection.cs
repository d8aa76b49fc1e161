/*
 * Three switch directions: None (0), Left (1) and Right (2).
 */
namespace NORDEVEX
{
    public enum SwitchDirection
    {
        None,
        Left,
        Right
    }
}
