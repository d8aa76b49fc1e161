namespace NORDEVEX
{
    /// <summary>
    /// Down, Left, Up, Right are 0..3. (d + 2) % 4 gives the opposite, e.g. Left 1 maps to Right 3.
    /// </summary>
    public enum Dir
    {
        Down,
        Left,
        Up,
        Right,
    }
}
