using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// An entity paired with the CleanType to apply to it.
    /// </summary>
    public struct LifetimeTrigger
    {
        public Entity              entity;
        public CleanType cleanType;
    }
}
