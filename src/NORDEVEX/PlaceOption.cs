/*
 * Defines two placement enums; in PlaceOption, noMinor equals CannotAddDecor, 1.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum PlaceOption
    {
        None,
        CannotAddDecor,
        CanAddDecor,
        each,
        pick,
        noMinor = CannotAddDecor,
    }

    [Serializable]
    public enum PlacePosition
    {
        Up,
        Down,
        Left,
        Right,
        MiddleRoom,
        CornerRoom,
        /// <summary>
        /// None is 6 rather than 0, so a default PlacePosition is Up.
        /// </summary>
        None,
        AnyWhere,
        Center,
        Edges,
        RandomInRoom,
        /// <summary>
        /// Ignore and Middle share the values 6 and 4 with None and MiddleRoom.
        /// </summary>
        Ignore = None,
        Middle = MiddleRoom,
    }
}
