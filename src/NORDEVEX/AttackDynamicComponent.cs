using Unity.Entities;

namespace NORDEVEX
{
    /// <summary> Spawned by ATTACK entity only</summary>
    public struct AttackDynamicComponent : IComponentData
    {
        /// <summary>
        /// Projectile entity spawned for this attack; it stays Entity.Null until something is
        /// spawned.
        /// </summary>
        public Entity projectileEntity;
    }
}
