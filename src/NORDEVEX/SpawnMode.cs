/*
 * Four spawn timing modes; Immediate is 0, the default.
 */
namespace NORDEVEX
{
    public enum SpawnMode
    {
        Immediate,
        BySeconds,
        Burst,
        Continuous
    }
}
