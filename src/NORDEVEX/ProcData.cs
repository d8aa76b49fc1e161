/*
 * Serializable proc settings: whether a handler is used, a status effect, chance, duration, value
 * and an indicator byte.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct ProcData
    {
        public bool useProcHandler;
        public StatusEffectID statusEffectID;
        public float chance;
        public float duration;
        public float value;
        public byte indicatorParameter;//storage in 0->1 for float value
    }
}
