/*
 * Weapon list contract that returns all, free or locked PamWeapon lists, plus an indexed lookup
 * and a single free lookup.
 */
using System.Collections.Generic;

namespace NORDEVEX
{
    public interface IWeaponManagerProvider
    {
        int WeaponCount { get; }
        List<PamWeapon> GetPamWeapons();
        List<PamWeapon> GetFreeWeapons();
        List<PamWeapon> GetLockWeapons();
        PamWeapon       GetPamWeapon(int index);
        PamWeapon       GetFreePamWeapon();
    }
}
