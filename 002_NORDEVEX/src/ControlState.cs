namespace NORDEVEX
{
    /// <summary>
    /// Mouse is 0, so it is the default state.
    /// </summary>
    public enum ControlState
    {
        Mouse,
        Gamepad,
        Keyboard
    }
}
