/*
 * Three health comparison modes; an unset field holds Default (0).
 */
using System;
using Unity.Entities;

namespace NORDEVEX
{
    [Serializable]
    public enum HealthCondition
    {
        Default,
        GreaterOrEqual,
        MaxHealth
    }
}
