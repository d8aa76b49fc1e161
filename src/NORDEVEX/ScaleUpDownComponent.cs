/*
 * Scale animation settings and progress for an entity. A ScalePattern chooses the style, alongside
 * enable and loop flags and a shared time and duration. The up and down phases have separate
 * durations. The start and target scales are float3 values, so each axis can be scaled by a
 * different amount.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct ScaleUpDownComponent : IComponentData
    {
        public bool canScale;
        public ScalePattern scalePattern;
        public bool loop;

        public float currentTime;
        public float duration;

        //Scale
        [VariantFirstSelect]
        public bool scaleUp;
        public float durationScaleUp;

        [VariantFirstSelect]
        public bool scaleDown;
        public float durationScaleDown;

        [VariantFirstSelect]
        public float3 startScaleValue;
        [VariantFirstSelect]
        public float3 targetScaleValue;
        public float3 scaleValueTemp;
        public float3 additionParameter;

        //Param setting
        public bool boolParameter;
    }

    [Serializable]
    public enum ScalePattern
    {
        Distortion,
        Pulse,
        ScaleSize,
        ScaleUp
    }
}
