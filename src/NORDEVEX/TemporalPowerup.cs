/*
 * Pairs a Powerup with an integer duration.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct TemporalPowerup
    {
        public Powerup powerup;
        public int duration;
    }
}
