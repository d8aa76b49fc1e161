/*
 * Serializable duration and speed, both floats.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct SwordWaveSetup
    {
        public float duration;
        public float speed;
    }
}
