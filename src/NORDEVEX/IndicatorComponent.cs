/*
 * Indicator state with rotation, size, timing and easing, plus two enums. IndicatorStates has
 * Appear 0, Waiting 1 and Disappear 2. InterporlationEases lists easing curves that other
 * components also use.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    public struct IndicatorComponent : IComponentData
    {
        public float                rotation;
        /// <summary>
        /// UnityEngine.Quaternion, unlike the Unity.Mathematics quaternion in other components;
        /// mixing the two needs a conversion.
        /// </summary>
        public Quaternion           offsetRotation;
        public float                size;
        public IndicatorStates      state;
        public float                time;

        public float                transitionTime;
        public float                delayTime;

        public InterporlationEases  appearEase;
        public InterporlationEases  disappearEase;

    }

    public enum IndicatorStates
    {
        Appear,
        Waiting,
        Disappear
    }

    // Shader need Gauss 19
    public enum InterporlationEases
    {
        Linear,         // 0
        QuadraticIn,    // 1
        QuadraticOut,   // 2
        CubicIn,        // 3
        CubicOut,       // 4
        QuarticIn,      // 5
        QuarticOut,     // 6
        ExponentialIn,  // 7
        ExponentialOut, // 8
        ElasticIn,      // 9
        ElasticOut,     // 10
        BackIn,         // 11
        BackOut,        // 12
        BounceOut,      // 13
        BounceBack,     // 14
        SineIn,         // 15
        SineOut,        // 16
        QuadOut,        // 17
        Custom,         // 18
        Gauss,           // 19
        /// <summary>
        /// Aliases: linear equals Linear (0) and EaseOutBack equals BackOut (12). A switch listing
        /// both names of one value fails to compile as a duplicate case.
        /// </summary>
        linear = Linear,
        EaseOutBack = BackOut
    }
}
