using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// An item category (sword, bow, fire ...). Compared by reference. value is its index in the
    /// TagManifest (from 1), used as a bit in kill masks. setBonuses[n - 1] is the bonus while n
    /// items with this tag are held (see TagBonusProvider).
    /// </summary>
    [CreateAssetMenu(menuName = "Database/ItemTag")]
    public class ItemTag : ScriptableObject
    {
        public string _id;
        public int value;
        // Bit of a meta tag (melee, ranged ...) in kill masks.
        public int maskValue;
        public List<Powerup> setBonuses;
        public bool haveDynamicSecondaryDamage;
        public DynamicSecondaryDamageData dynamicSecondaryDamageData;

        public string Id => _id;
    }
}
