using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Rotates from rotStart to rotEnd over duration.
    /// </summary>
    [GenerateAuthoringComponent]
    public struct RotateSpeedComponent : IComponentData
    {
        public float speed;
        public float current;
        public float duration;

        public quaternion rotEnd;
        public quaternion rotStart;
    }
}
