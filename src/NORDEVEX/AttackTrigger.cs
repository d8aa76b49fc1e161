/*
 * Serializable trigger point: a mode, a normalized value for curve-based timing and an ID.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public class AttackTrigger
    {
        public enum AttackTriggerMode
        {
            AttackStart,
            AttackEnd,
            AttackAnimationCurve
        }

        public AttackTriggerMode triggerMode;  //Static or Animation Curve
        public float triggerNormalizedValue;
        public int triggerID;
    }
}
