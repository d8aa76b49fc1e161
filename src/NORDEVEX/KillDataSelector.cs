/*
 * Serializable int range from min to max with an int value.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct KillDataSelector
    {
        public int min;
        public int max;
        public int value;
    }
}
