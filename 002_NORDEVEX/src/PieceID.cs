using System;
namespace NORDEVEX
{
    /// <summary>
    /// Floor is 0, so an unset PieceID reads as Floor rather than None; None is 10.
    /// </summary>
    [Serializable]
    public enum PieceID
    {
        Floor,
        WallUp,
        WallDown,
        WallLeft,
        WallRight,
        DeepUp,
        DeepDown,
        DeepLeft,
        DeepRight,
        Decor,
        None,
        Door,
        Window,
        Elevator,
    }
}
