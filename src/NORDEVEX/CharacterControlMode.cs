/*
 * Control modes; Forward360 is 0, so an unset field reads as Forward360.
 */
namespace NORDEVEX
{
    public enum CharacterControlMode
    {
        Forward360,
        TwinStick,
        Regular
    }
}
