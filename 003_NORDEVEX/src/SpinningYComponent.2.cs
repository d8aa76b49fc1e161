using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Spin about the Y axis alone, with y holding the current angle and speed its rate.
    /// </summary>
    [GenerateAuthoringComponent]
    public struct SpinningYComponent : IComponentData
    {
        public float y;
        public float speed;
    }
}
