/*
 * Identifies one runtime bonus by its resolver, item instance and index, with value equality, so
 * two objects built from the same three values match as the same dictionary or set key.
 */
using System;

namespace NORDEVEX
{
    /// <summary>
    /// A runtime bonus from an item's resolver. index -1 is the resolver's main value, 0, 1, ...
    /// its extra runtime bonuses.
    /// </summary>
    public class BonusPowerUpRuntimeDynamicResolverType : BonusPowerUpRuntimeType
    {
        public readonly DynamicPowerUpResolver dynamicPowerUpResolver;
        public readonly InstancedItem instancedItem;
        public readonly int index;

        public BonusPowerUpRuntimeDynamicResolverType(DynamicPowerUpResolver dynamicPowerUpResolver, InstancedItem instancedItem, int index)
        {
            this.dynamicPowerUpResolver = dynamicPowerUpResolver;
            this.instancedItem = instancedItem;
            this.index = index;
        }

        public override bool Equals(object obj)
        {
            // Resolver and item are compared with ==, which is reference equality unless their
            // types overload it; the index must also match, so -1 and 0 on one item are different
            // bonuses.
            return obj is BonusPowerUpRuntimeDynamicResolverType other && other.dynamicPowerUpResolver == dynamicPowerUpResolver &&
                   other.instancedItem == instancedItem && other.index == index;
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal objects always get equal
            // hash codes.
            return HashCode.Combine(dynamicPowerUpResolver, instancedItem, index);
        }
    }
}
