/*
 * Blink settings: an enable flag, the blink count and a running count, an easing curve, a timer
 * and duration, and start and end emission values. The static import lets InterporlationEases
 * members be written unqualified.
 */
using Unity.Entities;
using UnityEngine;
using static NORDEVEX.InterporlationEases;

namespace NORDEVEX
{
    public struct EmissionBlinkComponent : IComponentData
    {
        public bool             enable;
        public int              blinkCount;
        public int              count;
        public InterporlationEases blinkEase;
        public float            timer;
        public float            duration;
        public float            startEmissionValue;
        public float            endEmissionValue;
    }
}
