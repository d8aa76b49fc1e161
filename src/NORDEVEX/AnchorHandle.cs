using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// AnchorHandle is used when Unit hit real world collider (Physic Collider). 
    /// In physics world, collider's coordinate is not the same as unit's position (real world) so we needed anchor to do conversion.
    /// </summary>
    public struct AnchorHandle
    {
        public int id;
        /// <summary>
        /// Transform is a managed reference, so this struct is not unmanaged and can't go into
        /// native containers.
        /// </summary>
        public Transform transform;
    }
}
