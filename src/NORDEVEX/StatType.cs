/*
 * Twenty-two stat kinds numbered 0 to 21 in declared order. This enum is separate from
 * PowerUpStatID, so equal names differ in value: CritChance is 6 here but 11 there.
 */
namespace NORDEVEX
{
    public enum StatType
    {
        None,
        Damage,
        MagicDamage,
        CollateralDamage,
        HitChance,
        RetaliateChance,
        CritChance,
        CritMultiplier,
        MaxHealth,
        MaxEnergy,
        Armor,
        EnergySteal,
        LifeSteal,
        HealAmount,
        DodgeChance,
        EnergyShield,
        AttackSpeed,
        HealthRegen,
        EnergyRegen,
        ThornDamage,
        MagicBarrier,
        ExpGain,
    }
}
