/*
 * Three int fields, min, max and goldGainAmount, with no ordering enforced.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct GoldGivingOnHit
    {
        public int min;
        public int max;
        public int goldGainAmount;
    }
}
