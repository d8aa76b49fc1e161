/*
 * Controller map kinds; None is 0, and PS aliases Playstation.
 */
namespace NORDEVEX
{
    public enum ControllerMapType
    {
        None = 0,
        Keyboard,
        Xbox,
        Playstation,
        PS = Playstation
    }
}
