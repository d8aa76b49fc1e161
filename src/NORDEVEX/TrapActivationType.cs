/*
 * Byte-backed trap activation modes; Cooldown is 0, the default.
 */
namespace NORDEVEX
{
    public enum TrapActivationType : byte
    {
        Cooldown,
        Action,
        AutoByTime,
        ByDistance
    }
}
