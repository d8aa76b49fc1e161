/*
 * Serializable chest spawn settings; AnimationCurve is a class, so copies of this struct share one
 * curve.
 */
using System;
using UnityEngine;
namespace NORDEVEX
{
    [Serializable]
    public struct ChestConfig
    {
        public Vector2Int numbersChest;
        public float timeStartSpawnChest;
        public float durationSpawnChest;
        public AnimationCurve animationCurve;
    }
}
