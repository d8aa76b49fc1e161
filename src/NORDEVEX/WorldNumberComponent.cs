/*
 * Data for floating world numbers: WorldNumberComponent stores one number's start point, type,
 * scale, direction and per-phase durations, distances and animation streams; WorldNumberSetting is
 * a serializable set of colors for normal, crit and super-crit hits with scales and timings;
 * WorldNumberID tells damage numbers from health numbers.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    public struct WorldNumberComponent : IComponentData
    {
        public float3 startPoint;
        
        public WorldNumberID type;
        public float movementDuration;
        public float scale;
        public float2 direction;
        public float movementY;
        public float movementXZ;
        public float appearDuration;
        public float disappearDuration;
        public StreamAnimationType appearStream;
        public StreamAnimationType disappearStream;
        public StreamAnimationType movementStreamY;
        public StreamAnimationType movementStreamXZ;
    }

    [Serializable]
    public struct WorldNumberSetting
    {
        /// <summary>
        /// ColorUsage(true, true) shows alpha in the inspector and allows HDR intensities above 1.
        /// </summary>
        [ColorUsage(true, true)]public Color colorNormal;
        [ColorUsage(true, true)]public Color colorCrits;
        [ColorUsage(true, true)]public Color colorSuperCrit;
        public float duration;
        public float scale;
        public float superCritScale;
        public float movementDuration;
        public float appearDuration;
        public float disappearDuration;
        public float movementY;
        public float movementXZ;
    }
    
    public enum WorldNumberID 
    {
        Damage,
        Health,
    }
}
