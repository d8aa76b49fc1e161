namespace NORDEVEX
{
    /// <summary>
    /// Members without numbers are numbered by position, so inserting a new entry shifts the values
    /// of all entries after it. Add new stats at the end.
    /// </summary>
    public enum ItemStatID
    {
        None,
        Damage,
        AttackSpeed,       
        Range,
        Knockback,
        CritChange,
        CritModifier,
        Bounces,
        Projectiles,
        LifeSteal,
        Pierce,
        
        // New Added
        ProcChance,
        BounceChance,
        AttackSpeedBonus,
        ProcDuration,
        
        AreaOfEffect,
        ProcAmount,
        SecondaryDamage,
        SecondaryDamageModifier,
        ProjectilesChance,
        ProjectilesChanceOnHit,
        ChanceGivingGoldOnHit,
        DamageBonus,
        LifeLeechBonusGold,
        PierceDamage,
        DropMoreGoldWhenKill,
        CurseStatusChance,
        ExtraLifeStealEnemiesDead,
        DamageReduced,
        LambStatusChance,
        ChanceCreatePoisonCloud,
        AreaOfEffectModifier,
        Duration,
        LastHitCriticalDamage,
        ProjectilesOnHitAmount,
        AreaOfEffectScaleModifier,
        ProcStartStatusEffectChance,
        BounceDamageLoss,
        GachaBounceMaxMultiplier,
        PierceDamageLossFixed,
        
        SecondaryProcDamage,
        MoveSpeedReduced
    }
}
