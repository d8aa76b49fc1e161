/*
 * Numbers modifiers implicitly from EnemyHealth 0 to EliteSpeed 14, with EliteCount at 10.
 * Inserting a member shifts every later value.
 */
namespace NORDEVEX
{
    public enum Modifier
    {
        EnemyHealth,
        EnemyDamage,
        EnemySpeed,
        EnemyAmount,
        BossHealth,
        BossDamage,
        BossSpeed,
        GoldGain,
        ExperienceGain,
        ChestSpawn,
        EliteCount,
        WeaponLockCount,
        EliteHealth,
        EliteDamage,
        EliteSpeed
    }
}
