/*
 * Numbers pieces implicitly from Floor 0 to Init 14, with None at 10, so a default PieceID is
 * Floor. The underscored and plural names are aliases of the same values.
 */
using System;
namespace NORDEVEX
{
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
        Init,
        Wall_Up = WallUp,
        Wall_Down = WallDown,
        Wall_Left = WallLeft,
        Wall_Right = WallRight,
        DeepWall_Up = DeepUp,
        DeepWall_Down = DeepDown,
        DeepWall_Left = DeepLeft,
        DeepWall_Right = DeepRight,
        Doors = Door,
        Windows = Window,
    }
}
