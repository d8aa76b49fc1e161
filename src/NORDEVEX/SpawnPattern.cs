/*
 * Spawn patterns with explicit values 2 and 3, Physic naming 3; no member is 0, so
 * default(SpawnPattern) matches none.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum SpawnPattern
    {
        PerlinNoise = 2,
        PhysicsProp = 3,
        Physic = PhysicsProp,
    }
}
