/*
 * Enemy type ids with explicit numbers grouped roughly in tens, with gaps between the groups.
 */
namespace NORDEVEX
{
    /// <summary>
    /// Explicit values keep each id fixed when members are added; None (0) is the default for any
    /// unset EnemyID field.
    /// </summary>
    public enum EnemyID
    {
        None = 0,
        Creep1 = 1,
        Creep2 = 2,
        Creep3 = 3,

        Mosquito_1 = 9,
        SkeletonSmall_1 = 10,
        Ghoul_1 = 11,
        FatImp_1 = 12,
        Demon_Dog = 13,

        SkeletonGiant_1 = 20,
        UndeadWitch_1 = 21,
        UndeadReaper_1 = 22,
        Minotaur_1 = 23,
        UndeadTroll_1 = 24,

        GrimReaper_1 = 30,

        Gloom_1 = 40,
        Wraith_1 = 41,
        Creeper_1 = 42,

        SpiderKing = 62,
        Spider = 63,
        TombRoach = 64,

        SkeletonMage = 70,
        SkeletonNecromancer_1 = 71,

        Phantom = 80,
        GhostSoul = 81,
        SoulMage_1 = 82,
        DC_Reaper = 83,

        Bomb_1 = 90,
        WeirdBird_1 = 91,
        FireGolem = 100,

        DeathSmall_1 = 110,

        CyclopBat_1 = 120,
        EyeballBat_1 = 121,
        EyeballCreep_1 = 122,

        Nightmare_1 = 130,
        Nightmare_2 = 131,  // Hardcoded: Used for resolver
        Imp_1 = 140,
        Imp_Demon_1 = 142,
        Imp_Demon_2 = 143,
        Slime_Big = 144,
        Slime_Med = 145,
        Slime_Small = 146,
        CyclopBatWizard_1 = 150,
        CyclopBatWizard_2 = 151,

        DC_Reaper_2 = 160,
        Haunt_2 = 161,
        RatAssassin_1 = 162,

        Werewolf = 190,
        GiantZombie = 191,

        Flame_1 = 200,
        Goblin_1 = 201,
        GoblinWarior_1 = 202,

        WormRot_1 = 210,

        WormCreep_1 = 220,

        EarthWorm = 230,
        Worm = 235,
        SoulEater_1 = 240,
        /// <summary>
        /// The ELITE ids sit at 241..247 with 243 unused, right after SoulEater_1 at 240.
        /// </summary>
        ELITE_Succubus_1 = 241,
        ELITE_Succubus_2 = 242,

        ELITE_Gazer_1 = 244,
        ELITE_Demon_Brute = 245,
        ELITE_Death_Knight = 246,
        ELITE_Reaper = 247,

        Dark_Mage_Ver2 = 250,
        Dark_Keeper = 255,
        Demon_Soldier = 260,

        /// <summary>
        /// ItemBomb here is 900, a separate value from EntityPropID.ItemBomb at 202; the two enums
        /// share the name but not the number.
        /// </summary>
        ItemBomb = 900,

        /// <summary>
        /// Boss ids start at 1000; the FINAL_BOSS values 10001 and 10003 skip 10002, and IsDummy at
        /// 10004 is the highest.
        /// </summary>
        BOSS_LEVEL_10 = 1000,
        FINAL_BOSS_Sword = 10001,
        FINAL_BOSS_Axe = 10003,
        IsDummy = 10004,
    }
}
