/*
 * Pairs a runtime bonus power-up type with a ratio and a value.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct PowerUpRuntimeData
    {
        public BonusPowerUpRuntimeType bonusPowerUpRuntimeType;
        public float ratio;
        public float value;
    }
}
