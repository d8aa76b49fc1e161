/*
 * A read-write GameControlState input mode and a Vector2 gamepad aim axis.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface IInputModeCombatManger
    {
        GameControlState InputMode { get; set; }
        Vector2          GamepadAimAxis { get; set; }
    }
}
