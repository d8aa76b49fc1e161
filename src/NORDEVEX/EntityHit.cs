using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Records which entity was hit, with a double timestamp.
    /// </summary>
    public struct EntityHit
    {
        public Entity entity;
        public double timestamp;
    }
}
