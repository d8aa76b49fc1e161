/*
 * Control states with Mouse (0) as the default; Gamepad aliases Controller.
 */
namespace NORDEVEX
{
    public enum GameControlState
    {
        Mouse,
        Controller,
        Gamepad = Controller
    }
}
