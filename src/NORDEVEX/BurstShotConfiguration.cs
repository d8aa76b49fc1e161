/*
 * Serializable burst-shot settings: three jitter vectors and a per-shot interval, with no logic.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public class BurstShotConfiguration
    {
        public Vector3 angleJitter;

        public Vector3 aimJitter;

        public Vector3 spawnPositionJitter;

        public float intervalPerShot;
    }
}
