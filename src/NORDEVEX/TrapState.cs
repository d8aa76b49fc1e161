/*
 * Byte-backed trap states, UnderGround 0, the default, through Move 3.
 */
namespace NORDEVEX
{
    public enum TrapState : byte
    {
        UnderGround,
        OnFloor,
        Idle,
        Move
    }
}
