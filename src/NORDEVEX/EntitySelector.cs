using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// An entity, prop id and scale with an int min and max; ExtraItem embeds one.
    /// </summary>
    public struct EntitySelector
    {
        #region Public Fields

        public Entity entity;
        public EntityPropID propID;
        public float scale;
        public int min;
        public int max;

        #endregion
    }
}
