using System;

namespace NORDEVEX
{
    /// <summary>
    /// Which parts of a particle system FadeParticleSystem fades and restores.
    /// </summary>
    [Flags]
    public enum FadeParticleSystemType
    {
        Emission = 1 << 0,
        ColorOverLifeTime = 1 << 1
    }
}
