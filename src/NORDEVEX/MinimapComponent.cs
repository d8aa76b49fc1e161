using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Tags an entity for the minimap with an int item id.
    /// </summary>
    public struct MinimapComponent : IComponentData
    {
        public int itemID;
    }
}
