/*
 * Assigns each collector event an integer, in bands: the main events from 0 to 59, BlockWithShield
 * and TakeNoDamage at 200 and 201, the Stat_ events from 1024 to 1051, and further events from
 * 1052 to 1062, ending with TIME_ALLTIME. Every member from DODGED onward is a second name for an
 * earlier value and adds no new number.
 */
namespace NORDEVEX.Collector
{
    /// <summary>
    /// Serialized by value. Implicit members count up from the last explicit one, so inserting
    /// shifts every later member until the next explicit value.
    /// </summary>
    // The names the callers send are aliases of the declared events they match one to one; ENEMY_KILLED stays apart (CharacterManager sends it on overheal).
    public enum CollectorEventType
    {
        /// <summary>
        /// None is 0, so a CollectorEvent whose eventType was never set reads as None.
        /// </summary>
        None,

        DefeatEnemies,

        EarnGold,

        DefeatElites,

        ConsumeItems,

        HealHealthPoint,

        TakeDamage,

        DealDamage,

        BreakBarrel,

        EquipSameWeapons,

        EquipDifferentWeapons,

        MeleeDamage,

        RangedDamage,

        MagicDamage,

        ReachFloor,

        InventorySize,

        BurnDamage,

        RunVictory,

        RunVictoryWithChar,

        InventoryItemCount,

        LevelUp,

        DefeatFirstBoss,

        RunVictoryWithWeaponCount,

        RunVictoryWithDifficulty,

        NoDamageTakenInFloor,

        LessThanTenGoldEnterFloor,

        InflictStatusEffect,

        GoldValue,

        SpentGold,

        BuyItem,

        Dodged,

        NoWeaponsBoughtOnFloor,

        RunVictoryWithOnlyWeaponType,

        MaxedSetBonuses,

        RunVictoryWithWeaponsSameRarity,

        DefeatEnemiesWithBlessedMace,

        DefeatEnemiesWithStatusEffect,

        /// <summary>
        /// Explicit 38 leaves 37 without a member and makes NoLevelUpOnFloor 39; the next two
        /// explicit values likewise leave 40 and 42 free.
        /// </summary>
        NoMovementOnFloor = 38,

        NoLevelUpOnFloor,

        Lifesteal = 41,

        NoDashOnFloor = 43,

        DefeatEnemiesWithOneRangedShot,

        DefeatSuccubusElite,

        /// <summary>
        /// 48 skips 46 and 47 after DefeatSuccubusElite at 45, and 52 below likewise skips 51.
        /// </summary>
        EndFloorWithLessThanHalfHeath = 48,

        OverhealTimes,

        BurnShockSlowOnFirstBoss,

        TitaniteCount = 52,

        DefeatEnemiesWhileNotMoving,

        SpecificItemCount,

        WeaponWithTagCount,

        WeaponWithTagAndRarityCount,

        DefeatFinalBossAtDifficulty,

        RunFailureByDeath,

        NoWeaponOnFloor,

        /// <summary>
        /// A separate band: TakeNoDamage follows as 201, and a member added after it would become
        /// 202.
        /// </summary>
        BlockWithShield = 200,

        TakeNoDamage,

        /// <summary>
        /// Each Stat_ value is 1024 plus the same-named PowerUpStatID member, e.g. Stat_Luck 1034 =
        /// 1024 + Luck 10, so keeping that match means changing both enums together.
        /// </summary>
        Stat_None = 1024,
		Stat_Damage = 1025,
		Stat_MeleePower = 1026,
		Stat_ProjectilePower = 1027,
		Stat_MagicPower = 1028,
		Stat_AttackSpeed = 1029,
		Stat_MoveSpeed = 1030,
		Stat_Vitality = 1031,
		Stat_Recovery = 1032,
		Stat_Armor = 1033,
		Stat_Luck = 1034,
		Stat_CritChance = 1035,
		Stat_DodgeChance = 1036,
		Stat_Range = 1037,
		Stat_Knockback = 1038,
		Stat_ResourceGain = 1039,
		Stat_ExperienceGain = 1040,
		Stat_HealthGainPerFloor = 1041,
		Stat_Dash = 1042,
		Stat_LifeSteal = 1043,
		Stat_ItemPrice = 1044,
		Stat_Pierce = 1045,
		Stat_EnemySpeed = 1046,
		Stat_EnemyAmount = 1047,
		Stat_VitalityGainPerFloor = 1048,
		Stat_AreaOfEffect = 1049,
		Stat_EliteCount = 1050,
		Stat_AttackNullifyCount = 1051,

        /// <summary>
        /// Being implicit, TotalCount is 1052, one past Stat_AttackNullifyCount, and not a count of
        /// members; ENEMY_KILLED through TIME_ALLTIME then take 1053 to 1062.
        /// </summary>
        TotalCount,
        ENEMY_KILLED,
        WAVE_COMPLETED_WITH_X_WAVES_TAKES_NO_DAMAGE,
        CREATE_X_SETBONUS,
        PLAYER_BROKE,
        KillEnemyWithProjectile,
        KillEnemyWithLongRangedNonProjectileWeapon,
        RatGate,
        SetItemFromGrid,
        ANY_KILL_COMBO,
        TIME_ALLTIME,
        /// <summary>
        /// A shared value can't be told apart at run time: Enum.ToString may give either name, and
        /// C# rejects a switch that lists an alias and its target as separate cases.
        /// </summary>
        DODGED = Dodged,
        LIFESTEAL = Lifesteal,
        KillEnemy = DefeatEnemies,
        KillElite = DefeatElites,
        KillSuccubus = DefeatSuccubusElite,
        KillWithStatusEffect = DefeatEnemiesWithStatusEffect,
        StatusInflict = InflictStatusEffect,
        KillWhileStationary = DefeatEnemiesWhileNotMoving,
        EquippedSameKindOfWeapon = EquipSameWeapons,
        EquippedDifferentKindOfWeapon = EquipDifferentWeapons,
        ItemPurchased = BuyItem,
        EARNED_GOLD = EarnGold,
        TOOK_DAMAGE = TakeDamage,
        REGAINED_HEALTH_POINTS = HealHealthPoint,
        LEVELED_UP = LevelUp,
        BUY_WITH_GOLD = SpentGold,
        RangeDamage = RangedDamage,
        Floor = ReachFloor,
        CompleteRun = RunVictory,
        CompleteRunWithCharacter = RunVictoryWithChar,
        SetDifficulty = RunVictoryWithDifficulty,
        SetMaxWeaponsInSlot = RunVictoryWithWeaponCount,
        SetAllWeaponOfRarity = RunVictoryWithWeaponsSameRarity,
        DestroyFinalBoss = DefeatFinalBossAtDifficulty,
        PLAYER_BLOCKED_DAMAGE = BlockWithShield,
        NoWeaponBoughtThisFloor = NoWeaponsBoughtOnFloor,
        WAVE_COMPLETED_WITHOUT_TAKING_DAMAGE = NoDamageTakenInFloor,
        WAVE_NEW_REACH_WITH_LESS_10_GOLD = LessThanTenGoldEnterFloor,
        WAVE_COMPLETED_WITHOUT_MOVING = NoMovementOnFloor,
        WAVE_COMPLETED_WITHOUT_DASHING = NoDashOnFloor,
        WAVE_COMPLETED_WITHOUT_LEVELING = NoLevelUpOnFloor,
        WAVE_COMPLETED_WITH_LESS_THAN_50PERCENT_HP = EndFloorWithLessThanHalfHeath,
        /// <summary>
        /// NoWeaponOnFloor is 59, so an implicit member appended after this line would become 60,
        /// not 1063.
        /// </summary>
        WAVE_COMPLETED_WITHOUT_WEAPON = NoWeaponOnFloor
    }
}
