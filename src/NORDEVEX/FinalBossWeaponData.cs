/*
 * Serializable pair of an InventoryWeaponData and an int weapon count.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct FinalBossWeaponData
    {
        public InventoryWeaponData weaponData;
        public int                 numberWeapon;
    }
}
