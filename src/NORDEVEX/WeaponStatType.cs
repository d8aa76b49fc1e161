/*
 * Weapon stat kinds numbered 0 to 18 in declared order, with DamagePerSecond a second name for
 * DPS, 11.
 */
namespace NORDEVEX
{
    public enum WeaponStatType
    {
        None,
        Damage,
        AttackSpeed,
        Range,
        CritChance,
        CritModifier,
        LifeSteal,
        Bounces,
        Projectiles,
        Pierce,
        BlockDamage,
        DPS,
        Normal,
        Percentage,
        CritDamage,
        Time,
        LongTermConsciousness,
        MarkTarget,
        Summon,
        DamagePerSecond = DPS
    }
}
