using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// The weapons a composite weapon is made of; each is loaded as a weapon of its own.
    /// </summary>
    [Serializable]
    public class WeaponComponentData
    {
        public List<InventoryWeaponData> components = new List<InventoryWeaponData>();
    }
}
