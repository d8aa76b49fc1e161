/*
 * Pairs a thematic event with its chance.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct ThematicEventChance
    {
        public ThematicEvent thematicEvent;
        public float chance;
    }
}
