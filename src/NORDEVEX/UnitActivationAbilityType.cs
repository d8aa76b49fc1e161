/*
 * Names activation ability kinds: none, dash, attack charge or repeated rotation.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public enum UnitActivationAbilityType
    {
        None,
        Dash,
        AttackCharge,
        RepeatRotate,
    }
}
