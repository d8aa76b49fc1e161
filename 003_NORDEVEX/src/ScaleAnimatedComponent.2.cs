using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Scales up to targetScale, then scales down once startScaleDown is set.
    /// </summary>
    [GenerateAuthoringComponent]
    public struct ScaleAnimatedComponent : IComponentData
    {
        public float durationScaleUp;
        public float timerScaleUp;
        public float targetScale;

        public bool startScaleDown;
        public float durationScaleDown;
        public float timerScaleDown;
        public float beginningScale;
    }
}
