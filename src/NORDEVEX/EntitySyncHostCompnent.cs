/*
 * Sync flags and a clean mode for an entity tied to a host.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct EntitySyncHostCompnent : IComponentData
    {
        public bool             isSync;
        public bool             syncWithAnchor;

        public bool             cleanParticleSystem;
        public CleanType        cleanMode;
        public bool             hasSfx;
    }

    /// <summary>
    /// Backed by byte: None 0 up to FadeAlphaColorLifeTime 3. LifeTimeComponent and LifetimeTrigger
    /// also use this enum.
    /// </summary>
    public enum CleanType : byte
    {
        None,
        CleanParticleSystem,
        CleanParticleImmediately,
        FadeAlphaColorLifeTime,
    }
}
