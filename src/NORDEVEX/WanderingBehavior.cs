/*
 * Byte-backed wander modes: None 0 or AtDistance 1.
 */
namespace NORDEVEX
{
    public enum WanderingBehavior : byte
    {
        None,
        AtDistance
    }
}
