using Unity.Entities;

namespace NORDEVEX
{
    /// <summary> Mark trap can be break by the attack </summary>
    public struct BreakableTrapComponent : IComponentData
    {
        /// <summary>
        /// Trap type that this breakable reports when an attack breaks it.
        /// </summary>
        public TrapID trapId;
    }
}
