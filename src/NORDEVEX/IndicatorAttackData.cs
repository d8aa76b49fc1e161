/*
 * Serializable runtime state for one attack indicator: sword and indicator objects, a cloned
 * material, timer, radius and rotation, fade and tracking durations, and a clean flag.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct IndicatorAttackData
    {
        public GameObject sword;
        public GameObject indicatorObj;
        public Material   cloneMaterial;
        
        public float timer;
        public float radius;
        public float rotValue;
        
        public float fadeInDuration;
        public float targetTrackDuration;
        public float fadeTimer;
        public float fadeOutDuration;

        public bool clean;
    }
}
