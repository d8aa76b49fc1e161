/*
 * Serializable poison cloud settings: a power-up resolver, base damage, life time, chance, slow
 * value, durations, height and a maximum merge distance.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct PoisonCloudData
    {
        public DynamicPowerUpResolver dynamicPowerUpResolver;
        public float damageBase;
        public float lifeTime;
        public float chance;
        public float slowValue;
        public float duration;
        public float procDuration;
        public float yPosition;
        public float maxDistanceMergeCloud;
    }
}
