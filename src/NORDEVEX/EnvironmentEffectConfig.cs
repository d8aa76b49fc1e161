/*
 * Serializable effect prefab with particle rate and padding floats.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct EnvironmentEffectConfig
    {
        public GameObject prefab;
        public float particleRate;
        public float padding;
    }
}
