/*
 * Theme kinds: Default 0, Library 1 and Floor1 2.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum ThemeType
    {
        Default = 0,
        Library,
        Floor1,
    }
}
