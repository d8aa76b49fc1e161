/*
 * Priorities 0..4; Chest is 0 despite being listed fourth, so a default EntityPriority reads as
 * Chest.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum EntityPriority
    {
        Boss = 1,
        Elite = 2,
        Enemies = 3,
        Chest = 0,
        Breakable = 4,
    }
}
