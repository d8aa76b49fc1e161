using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Internal pair of an entity and whether it has non-uniform scale.
    /// </summary>
    internal struct EntityInfo
    {
        public Entity entity;
        public bool hasNonUniformScale;
    }
}
