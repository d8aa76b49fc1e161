/*
 * Runtime record of a dynamic power-up resolver with its source and affected instanced items.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct DynamicPowerUpResolverBase
    {
        public DynamicPowerUpResolver dynamicPowerUpResolver;
        public InstancedItem sourceInstancedItem;
        public InstancedItem affectedInstancedItem;
    }

}
