/*
 * Serializable enum of two projectile kinds; DefaultProjectile is 0.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum ProjectileType
    {
        DefaultProjectile,
        HomingProjectile,
    }
}
