using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// An area a weapon has just aimed at: for life seconds, targets inside it are left to queries
    /// of at least its priority (see ProximitySystem), so the weapons spread their shots.
    /// </summary>
    public struct PrioritySpot
    {
        public float3 center;
        public float radius;
        public int priority;
        public float life;
    }
}
