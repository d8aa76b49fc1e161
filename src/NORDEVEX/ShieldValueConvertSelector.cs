/*
 * Serializable float range from min to max with a shield value.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct ShieldValueConvertSelector
    {
        public float min;
        public float max;
        public float shieldValue;
    }
}
