/*
 * Serializable float value paired with a PowerUpStatID.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct PowerUpTextData
    {
        public float value;
        public PowerUpStatID powerUpStatID;
    }
}
