using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// startRots and timer hold runtime state, while the other fields come from the scene.
    /// </summary>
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

    /// <summary>
    /// Pattern on how the props spin
    /// </summary>
    [Serializable]
    public enum SpinPattern
    {
        /// <summary>
        /// No rotation at all
        /// </summary>
        None,
        
        /// <summary>
        /// If the hero on the right side of the spinning object then it spin left and vice versa
        /// </summary>
        SpinFollowHero,
        
        /// <summary>
        /// The prop will always change its spin axis from time to time 
        /// </summary>
        SpinAroundAngle,
        
        /// <summary>
        /// The prop spin based on its local Y axis
        /// </summary>
        LocalYAxis,
        
        /// <summary>
        /// The prop stay spinning on its original axis
        /// </summary>
        LockSpin,
        
        /// <summary>
        /// The prop will spinning and stop at the certain degree in next turn
        /// </summary>
        RotateByDegrees,
        Spin,
        ControlSpin,
        RotateOrigin,
    }
}
