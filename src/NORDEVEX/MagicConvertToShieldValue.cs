/*
 * Serializable row pairing a minimum magic power with a shield value.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct MagicConvertToShieldValue
    {
        public float magicPowerRangeMin;
        public float shieldValue;
    }
}
