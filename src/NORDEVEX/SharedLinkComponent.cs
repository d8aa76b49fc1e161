using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// CurveLinkSystem Part
    /// </summary>
    public struct SharedLinkComponent : ISharedComponentData
    {
        /// <summary>
        /// Shared component: entities are grouped in chunks by linkID, so changing it moves the
        /// entity to a different chunk.
        /// </summary>
        public int linkID;
    }
}
