using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Prefab of each entity prop, and the props that LifetimeSystem converts up front.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/EntityPropManifest")]
    public class EntityPropManifest : ScriptableObject
    {
        public List<EntityPropInfo> props;
        public List<EntityPropID> lifetimeBirthProps;

        /// <summary>
        /// The first entry with a matching propID; null when there is none.
        /// </summary>
        public GameObject GetPrefab(EntityPropID propID)
        {
            if (props == null) return null;
            foreach (var prop in props)
            {
                if (prop.propID == propID) return prop.prefab;
            }
            return null;
        }
    }
}
