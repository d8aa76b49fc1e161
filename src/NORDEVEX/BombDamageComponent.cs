using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Splits one bomb's damage into separate amounts for enemies and for the hero.
    /// </summary>
    public struct BombDamageComponent : IComponentData
    {
        public float damageToEnemy;
        public float damageToHero;
    }
}
