using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Tags the entities of a chain-lightning effect.
    /// </summary>
    public struct LightingChainComponent : IComponentData
    {
    }
}
