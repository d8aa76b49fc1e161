/*
 * Declares two id enums: PowerUpStatID for power-up stats, running implicitly from None at 0 to
 * JUICE_CONVERTER_CONVERT at 86 with three extra names for None, and StatusEffectID, stored as a
 * 16-bit short, for status effects. StatusEffectID counts implicitly up to Slow at 11, then writes
 * each value from 13 to 27.
 */
namespace NORDEVEX
{
    public enum PowerUpStatID
    {
        /// <summary>
        /// None through AttackNullifyCount, 0 to 27, line up with CollectorEventType's Stat_
        /// members at 1024 plus the same number, so inserting a member above AttackNullifyCount
        /// breaks that match.
        /// </summary>
        None,
        Damage,
        MeleePower,
        ProjectilePower,
        MagicPower,
        AttackSpeed,
        MoveSpeed,
        Vitality,
        Recovery,
        Armor,
        Luck,
        CritChance,
        DodgeChance,
        Range,
        Knockback,
        ResourceGain,
        ExperienceGain,
        HealthGainPerFloor,
        Dash,
        LifeSteal,
        ItemPrice,
        Pierce,
        EnemySpeed,
        EnemyAmount,
        VitalityGainPerFloor,
        AreaOfEffect,
        EliteCount,
        AttackNullifyCount, // It's not a stat, but we add it for convenience.
        GoldStart,
        AdditionBarrelsCount,
        Revival,
        HealthPercentage,
        FreeRoll,
        PickupRange,
        DashCooldown,
        MaxHealthBouns,
        weaponTierStartingBonus,
        ConsumableItemsPrice,
        ChanceGivingGoldOnHit,
        Bigger,
        PierceDamage,
        MaxDodgeBonus,
        CritModifier,
        CurseStatusData,
        DamagePercentage,
        LambStatusData,
        EnergyShield,
        DamageOverTimeBonus,
        DamagedPercentDynamic,
        MaterialDropChance,
        DamageRatioBonusRuntime,
        AttackSpeedBonusRuntime,
        BlockDamage,
        CurseStatusDmgRatio,
        /// <summary>
        /// This is 54, distinct from ChanceGivingGoldOnHit at 38, just as MovementSpeed at 61 is
        /// not MoveSpeed at 6.
        /// </summary>
        ChanceToGetGoldOnHit,
        StatusEffectDamageRatio,
        MaxHealth,
        ArmorPoint,
        Dodge,
        ShieldPlayer,
        Regeneration,
        MovementSpeed,
        IncreaseEnemyAmount,
        IncreaseEliteCount,
        ShieldPlayerDamage,
        AdditionalPrimaryDamageBonus,
        PrimaryDamagePercentBonus,
        CritPower,
        PierceDamageReduce,
        Strength,
        Skill,
        Dexterity,
        Health,
        BlockAmount,
        LightAttackSpeed,
        SkillCooldown,
        Curse,
        DamageBase,
        EffectChance,
        ArmorFlatIncrease,
        BonusAttack,
        ArmorPercentageIncrease,
        ItemStat_RS_SpellsPerCast,
        ItemStat_WS_KillEliteOrMinibossToUnlockPowerUp,
        AdditionalScale_ArmorAttribute,
        ItemStat_CS_Shield,
        JUICE_CONVERTER_CONVERT,
        /// <summary>
        /// These name None, 0, so an implicit member added after them would be 1 and share Damage's
        /// value.
        /// </summary>
        Undefined = None,
        Default = None,
        NOT_ASSIGNED = None,
    }

    public enum StatusEffectID : short
    {
        None,

        Cold,
        Shock,
        Burn,
        Bleed,

        Marked,
        DelayedIceBomb,
        Curse,
        Lamb,
        PoisonCloud,
        HaveStatus,
        Slow,
        
        /// <summary>
        /// Explicit 13 leaves 12 without a member; values then run one by one to 27.
        /// </summary>
        ButcherFeast = 13,
        HolyRelic_Debuff = 14,
        Chill = 15,
        LightningCharge = 16,
        Feast = 17,
        IceExplosion = 18,
        CurseStatus = 19,
        LambStatus = 20,
        Uprise = 21,
        Ignite = 22,
        Poison = 23,
        CausticStatus = 24,
        Staggered = 25,
        Blind = 26,
        ConquerorsBlessing_Indicator = 27,
        SHOCK = Shock,
    }
}
