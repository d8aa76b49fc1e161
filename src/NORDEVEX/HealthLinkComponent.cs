using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Current and total health under a shared linkID.
    /// </summary>
    public struct HealthLinkComponent : IComponentData
    {
        public int              linkID;
        public float            health;
        public float            totalHealth;
    }
}
