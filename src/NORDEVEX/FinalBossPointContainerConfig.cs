using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Where FinalBossPointContainer places the boss's weapon mount points (positionCurve sampled
    /// 0..1, scaled and offset) and how it turns them (lookAtType and its settings).
    /// </summary>
    [Serializable]
    public class FinalBossPointContainerConfig
    {
        public VectorStream3 positionCurve;
        public Vector3 scale = Vector3.one;
        public Vector3 additionDirection;

        public bool overrideRotationCycle;
        public Vector3 rotationCycleAxis = Vector3.right;
        public float rotationCycleRemapMax = 4.0f;

        public BossWeaponLookAtType lookAtType;
        /// <summary>
        /// PresetCurve: Euler angles sampled per point, plus additionYAngle mirrored by side.
        /// </summary>
        public VectorStream3 rotationCurve;
        public float additionYAngle;
        /// <summary>
        /// TowardSpine settings.
        /// </summary>
        public float spineYDelta;
        public float spineForwardDelta;
        public Vector3 additionRotation;
        public float additionRotationEffectNearBound;
        /// <summary>
        /// AnimationCurve: fractions of a full turn per axis.
        /// </summary>
        public AnimationCurve xRotationCurve;
        public AnimationCurve yRotationCurve;
        public AnimationCurve zRotationCurve;
    }
}
