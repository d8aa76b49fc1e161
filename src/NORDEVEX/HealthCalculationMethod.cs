/*
 * Serializable two-value enum in which None, value 0, is the default.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum HealthCalculationMethod
    {
        None,
        CurrentHealthPercentage
    }
}
