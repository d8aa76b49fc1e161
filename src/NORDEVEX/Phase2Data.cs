/*
 * Serializable floats: the phase-two health threshold, the setup duration and the weapon-fall
 * reset time.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct Phase2Data
    {
        public float healthThresholdStartPhase2;
        public float durationSetupPhase2;
        public float timeResetWeaponFall;
    }
}
