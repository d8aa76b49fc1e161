/*
 * Serializable scripted shot: an animation type, and for force, angle, rotation speed and gravity
 * a float2 range with an AnimationCurve by distance, plus an allowed distance range.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct ScriptedShotInfo
    {
        public StreamAnimationType animationType;
        public float2 forceRange;
        public AnimationCurve forceByDistanceCurve;
        public float2 angleRange;
        public AnimationCurve angleByDistanceCurve;
        public float2 rotationSpeedRange;
        public AnimationCurve rotationSpeedByDistanceCurve;
        public float2 gravityRange;
        public AnimationCurve gravityByDistanceCurve;
        public float2 allowDistanceRange;
    }
}
