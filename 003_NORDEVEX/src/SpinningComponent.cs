using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// startRots and timer hold runtime state, while the other fields come from the scene.
    /// </summary>
    [DisallowMultipleComponent]
    [GenerateAuthoringComponent]
    public struct SpinningComponent : IComponentData
    {
        public SpinPattern spinPattern;

        public float angle;
        public float speed;
        public float3 axis;

        public float timer;

        public bool spinLeft;
        public bool spinRight;

        public quaternion startRots;
        public bool fixedSpinAxis;
        public float duration;
        public StreamAnimationType easingType;
    }
}
