namespace NORDEVEX
{
    /// <summary>
    /// Down, Left, Up, Right are 0..3. (d + 2) % 4 gives the opposite, e.g. Left 1 maps to Right 3.
    /// </summary>
    // Compass and shelf names for the same four turns: North/Back Up, South/Front Down, East Right, West Left.
    public enum Dir
    {
        Down,
        Left,
        Up,
        Right,
        North = Up,
        South = Down,
        East = Right,
        West = Left,
        Front = Down,
        Back = Up,
    }
}
