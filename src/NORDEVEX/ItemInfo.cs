using System;
using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Serializable entity with a prop id and a break prop id.
    /// </summary>
    [Serializable]
    public struct ItemInfo
    {
        public Entity entity;
        public EntityPropID id;
        public EntityPropID breakId;
    }
}
