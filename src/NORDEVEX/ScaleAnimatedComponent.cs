/*
 * A two-phase scale animation, with an up phase and a down phase that each have their own duration
 * and timer.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct ScaleAnimatedComponent : IComponentData
    {
        public float durationScaleUp, timerScaleUp, targetScale;
        public bool startScaleDown;
        public float durationScaleDown, timerScaleDown, beginningScale;
    }
}
