/*
 * Declares ability spawn settings: AbilitySpawnID names each spawnable ability with a fixed
 * number, AbilitySpawnInfo holds the serializable per-ability settings such as mode, offsets,
 * muzzle, unit id and count, arc and melee range, and AbilitySpawnMode lists the spawn kinds.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Values are explicit and grouped with gaps such as 24..29 and 36..39, so a new id can fill a
    /// gap without moving existing ones; None is 0, the default.
    /// </summary>
    public enum AbilitySpawnID
    {
        None = 0,
        MeleeAttack_Hemisphere_1 = 1,
        MeleeAttack_Hemisphere_2 = 2,
        SpiderKing_Projectile = 3,
        SpiderKing_SpiderUnit = 4,
        Spider_Bite = 5,
        SkeletonMage_Projectile = 6,
        Phantom_GhostSoulUnit = 7,
        Phantom_ComboMeleeAttack = 8,
        GhostSoul_PhantomReborn = 9,
        Bomb_Explo = 10,
        Werewolf_AOE_GroundSlam = 11,
        Minotaur_Melee_Overhead_Slash = 12,
        GiantZombie_AOE_GroundSlam = 13,
        ImpDemon_Projectile = 14,
        ImpDemon_2_Projectile_AOE = 15,
        DC_Reaper_Projectile = 16,
        Imp_Charge_Attack_Smoke = 17,
        Slime_Big_Summon_Unit = 18,
        Slime_Med_Summon_Unit = 19,
        Projectile_CyclopBat = 20,
        Projectile_CyclopBatWizard = 21,
        Projectile_CyclopWizard = 22,
        EyeballCreep_1_Sniper_Projectile = 23,

        MeleeAttack_Nightmare = 30,
        SpinAttack_Nightmare = 31,
        Goblin_Warior_Smash = 32,
        Goblin_Warior_Jump_trail = 33,
        GiantZombie_Jump_trail = 34,
        Demon_Dog_Bite_atk = 35,


        MeleeAttack_Flame = 40,
        MeleeAttack_Ghoul = 41,
        MeleeAttack_FatImpt_1 = 42,
        MeleeAttack_Goblin_1 = 43,
        MeleeAttack_Troll_1 = 44,
        SkeletonNecromancer_DarkFireball_Projectile = 45,
        SkeletonNecromancer_SkeletonSmall_Summon = 46,
        SkeletonNecromancer_UndeadReaper_Summon = 47,
        EarthWorm_SpawnWorm = 50,
        Worm_AttackMelee = 51,
        SoulMage_EnergyWave_Projectile = 52,
        UndeadWitch_Projectile_AOE = 53,
        SkeletonGiant_Melee_Slash = 54,
        SoulEater_Melee_SwordSlash = 60,
        UndeadReaper_Melee_ComboAtk = 61,
        Gazer_1_360Multishot = 62,
        Gazer_1_360Multishot_Homing = 63,
        DC_Reaper_ComboMeleeAttack = 67,
        Succubus_1_BloodFlame = 70,
        Succubus_1_DashTrail = 71,
        Succubus_2_ChargeTrail = 72,
        Succubus_2_DashForwardTrail = 73,
        Succubus_2_DashRandomTrail = 74,
        DemonBrute_Combo_Atk_1 = 75,
        DemonBrute_Combo_Atk_2 = 76,
        DemonBrute_GroundSlam = 77,
        DeathKnight_SpinAtk_1 = 78,
        DeathKnight_Dash_trail = 79,
        ELITE_Reaper_ComboAtk = 80,
        ELITE_Reaper_SpinSlash = 81,

        Bomb_Explo_OnDie = 90,
        WeirdBird_Explo_OnDie = 91,
        WeirdBird_Charge_Trail = 92,

        WormCreep_SmokeTrail = 100,
        WormRot_SmokeTrail = 101,
        Creeper_SpinTrail = 102,

        FireGolem_SpinTrail = 103,
        Haunt_2_Teleport_MeleeAttack_MeleeSlap = 160,
        RatAssassin_Teleport_MeleeAttack_Thrust = 161,

        /// <summary>
        /// SoulMage_Ver2 at 200 is a separate id from SoulMage_EnergyWave_Projectile at 52.
        /// </summary>
        SoulMage_Ver2_EnergyWave_Projectile = 200,

        Dark_Keeper_Projectile = 205,

        Demon_Soldier_Axe = 210,
     

        /// <summary>
        /// Boss entries start at 1000, well above the highest regular id of 210, which leaves room
        /// below them.
        /// </summary>
        BOSSLEVEL_10_DeathMage_Projectile = 1000,
        BOSSLEVEL_10_DeathMage_LeftSlash = 1001,
        BOSSLEVEL_10_DeathMage_RightSlash = 1002,
        BOSSLEVEL_10_DeathMage_ProjectileHoming = 1003,
        /// <summary>
        /// Entity_nil is an alias of None, so a value of 0 matches both names.
        /// </summary>
        Entity_nil = None,
    }

    /// <summary>
    /// Serializable lets Unity store this struct inside assets and edit it in the inspector; a
    /// default value has spawnMode None and every flag false.
    /// </summary>
    [Serializable]
    public struct AbilitySpawnInfo
    {
        public AbilitySpawnMode spawnMode;
        public bool hasIndicator;
        public bool isDamageOveride;
        public float projectileDamage;
        public float projectileDelay;
        public bool inheritDirection;
        public bool followUnitForwardDirection;
        public float scaleForwardDistance;
        public float3 spawnOffset;
        public float jitterRadius;
        public bool randomizeGameTimeFirstFrame;
        public bool hasMuzzle;
        public MuzzleID muzzleID;
        public EnemyID unitID;
        public Vector2Int unitAmount;
        public ProjectileAbilitySpawnMode projectileSpawnMode;
        public float arc;
        public int2 amountInArc;
        public float meleeAttackRange;
    }

    /// <summary>
    /// Modes run from 0 to 7; None (0) is the default, and Nil aliases it.
    /// </summary>
    public enum AbilitySpawnMode
    {
        None = 0,
        Projectile = 1,
        Ground = 2,
        Unit = 3,
        ComboProjectile = 4,
        Normal = 5,
        Priority = 6,
        ComboAttack = 7,
        Nil = None,
    }
}
