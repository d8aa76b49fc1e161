using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Lifetime after which the projectile's attack is discarded.
    /// </summary>
    [GenerateAuthoringComponent]
    public struct ProjectileLifetimeComponent : IComponentData
    {
        public float discardAttackAtLifetime;
    }
}
