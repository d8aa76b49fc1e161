/*
 * UI controller buttons: Navigative to Dash run 0 to 15, Combine and SelectAndDeselect sit at 100
 * and 101, and LOCK and UNLOCK name Lock 9 and Unlock 10.
 */
namespace NORDEVEX
{
    public enum TypeUIControllerButton
    {
        Navigative,
        Confirm,
        Cancel,
        Drag,
        Switch,
        Rotate,
        RotateMouse,
        Drop,
        StatPanel,
        Lock,
        Unlock,
        MoveLeft,
        MoveRight,
        MoveUp,
        MoveDown,
        Dash,
        Combine = 100,
        SelectAndDeselect = 101,
        LOCK = Lock,
        UNLOCK = Unlock,
    }
}
