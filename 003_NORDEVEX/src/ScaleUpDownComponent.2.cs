using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Scale animation chosen by scalePattern, optionally looping.
    /// </summary>
    [GenerateAuthoringComponent]
    public struct ScaleUpDownComponent : IComponentData
    {
        public bool             canScale;
        public ScalePattern     scalePattern;

        public bool             loop;
        public float            currentTime;
        public float            duration;

        public bool             scaleUp;
        /// <summary>
        /// Read only when scaleUp is set.
        /// </summary>
        public float            durationScaleUp;

        public bool             scaleDown;
        /// <summary>
        /// Read only when scaleDown is set.
        /// </summary>
        public float            durationScaleDown;

        public float3           startScaleValue;
        public float3           targetScaleValue;

        /// <summary>
        /// Temporary scale between frames; it is not authored.
        /// </summary>
        public float3           scaleValueTemp;

        public float3           additionParameter;
        public bool             boolParameter;
    }

    /// <summary>
    /// Distortion is 0, so it is the default.
    /// </summary>
    [Serializable]
    public enum ScalePattern
    {
        Distortion,
        Pulse,
        ScaleSize
    }
}
