/*
 * A two-member enum: Normal is 0 and StageModifier is 1.
 */
using System;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public enum ModifierType
    {
        Normal,
        StageModifier,
    }
}
