/*
 * Defines a byte-sized enum in which Nil is an alias of None, value 0.
 */
using static Unity.Mathematics.math;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public enum KeepDistanceBehavior : byte
    {
        None,
        MoveAlways,
        Lazy,
        InRange,

        Nil = None
    }
    
}
