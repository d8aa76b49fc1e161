/*
 * Two sides: Left (0), the default, and Right (1).
 */
namespace NORDEVEX
{
    public enum SideAttack
    {
        Left,
        Right
    }
}
