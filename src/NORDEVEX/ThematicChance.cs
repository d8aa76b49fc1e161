/*
 * Pairs a map theme id with its chance.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct ThematicChance
    {
        public MapThemeID themeID;
        public float chance;
    }
}
