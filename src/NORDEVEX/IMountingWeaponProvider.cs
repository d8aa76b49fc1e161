/*
 * Indexed weapon access: attack weapon and mounted position lookups, plus switching between attack
 * and mounted states with an optional tween, and the duration of each switch.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface IMountingWeaponProvider
    {
        int WeaponCount { get; }
        BossMeleeWeapon GetAttackWeapon(int index);
        Vector3 GetMountedPosition(int index);
        void SwitchToAttackWeapon(int index, bool useTween);
        void SwitchToMountedWeapon(int index, bool useTween);

        float SwitchToAttackWeaponDuration { get; }
        float SwitchToMountedWeaponDuration { get; }
    }
}
