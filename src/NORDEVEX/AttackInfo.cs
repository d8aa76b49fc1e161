/*
 * Holds a frame, an entity and an embedded EnemyProjectileComponent value; ComboAttackInfo keeps
 * these in a blob array.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct AttackInfo
    {
        public int frame;
        public Entity entity;
        public EnemyProjectileComponent enemyProjectileComponent;
    }
}
