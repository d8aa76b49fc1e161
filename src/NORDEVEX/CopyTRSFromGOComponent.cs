using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Four flags choosing which transform parts are copied from a GameObject.
    /// </summary>
    public struct CopyTRSFromGOComponent : IComponentData
    {
        public bool copyScale;
        public bool copyLocalToWorld;
        public bool copyTransform;
        public bool copyRotation;
    }
}
