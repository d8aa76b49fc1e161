namespace NORDEVEX
{
    /// <summary>
    /// Mouse is 0, so it is the default state.
    /// </summary>
    // CursorManager sets Mouse, Keyboard or Controller; the mouse-pointer checks (Gameplay, gameplay, Normal, MouseControl, Kbm, NONE) all mean Mouse, the pad ones Gamepad.
    public enum ControlState
    {
        Mouse,
        Gamepad,
        Keyboard,
        Controller = Gamepad,
        GamepadATKControl = Gamepad,
        MouseControl = Mouse,
        Gameplay = Mouse,
        gameplay = Mouse,
        Normal = Mouse,
        Kbm = Mouse,
        NONE = Mouse
    }
}
