/*
 * Serializable scatter-shot settings: a bonus mode, two arc values beside a flag, and distribution
 * and jitter options.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public class ScatterShotConfiguration
    {
        public ScatterShotBonusMode scatterShotBonusMode;

        public bool arcBasedOnAmount;
        public float arcByAmount;
        public float arc;

        public bool distributeEvenly;
        public Vector3 angleJitter;
    }
}
