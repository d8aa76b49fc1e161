/*
 * Prop ids with explicit numbers in blocks: crystals, meta currency, coin tiers, items, chest,
 * room furniture, projectile hit and death effects, weapon VFX and traps.
 */
namespace NORDEVEX
{
    /// <summary>
    /// Explicit values keep the ids fixed; None (0) is the default, and the gaps between blocks
    /// leave room for new ids.
    /// </summary>
    public enum EntityPropID
    {
        None = 0,
        CrystalRed = 1,
        CrystalGreen = 2,
        CrystalBlue = 3,

        MetaCurrency1 = 90,
        MetaCurrency2 = 91,

        CoinTier1 = 100,
        CoinTier2 = 101,
        CoinTier3 = 102,
        CoinTier4 = 103,
        CoinTier5 = 104,
        CoinTier6 = 105, // Gem
        CoinTier7 = 106, // Diamond
        CoinTier8 = 107,

        ItemHealth = 200,
        ItemInvulnerable = 201,
        ItemBomb = 202,
        /// <summary>
        /// ItemBombExplo (203) can also be reached through its alias Item_BombExplo at the end of
        /// the enum.
        /// </summary>
        ItemBombExplo = 203,
        
        ItemExpandInventory = 204,
        ItemIncreaseMeleePower = 205,
        PoisonCloud = 206,
        ItemBarrelBomb = 207,

        Chest_1 = 500,

        Vase_1 = 701,
        Vase_2 = 702,
        Vase_3 = 703,
        Vase_4 = 704,
        Vase_5 = 705,

        WoodBox_1 = 706,
        WoodBox_2 = 707,
        WoodBox_3 = 708,

        Barrel = 750,
        Bottle1 = 751,
        Bottle2 = 752,
        Bottle3 = 753,
        Bottle4 = 754,
        Bottle5 = 755,
        Bottle6 = 756,
        Bottle7 = 757,
        CandleLight = 758,
        Chair = 759,
        Table = 760,

        WoodenRack1 = 761,
        WoodenRack2 = 762,
        DeskBook = 763,
        Globe = 764,
        SmallTable = 765,
       
        // Poison Vase
        
        PoisonVase = 800,
        /// <summary>
        /// The 1000..1012 block holds projectile on-hit and on-die props.
        /// </summary>
        SpiderKing_Projectile_OnHit = 1000,
        Skeleton_Projectile_OnHit = 1001,
        CyclopBat_Projectile_OnHit = 1002,
        ImpDemon_HomingProjectile_OnHit = 1003,
        BossLevel10_DeathMage_Projectile_OnHit = 1004,

        ImpDemon_AOEProjectile_OnHit = 1005,
        Haunt_HomingProjectile_OnHit = 1006,
        CyclopBatWizard2_OnHit = 1007,

        SkeletonMage_AOEProjectile_OnHit = 1008,
        UndeadWitch_AOEProjectile_OnHit = 1009,
        Dark_Keeper_Projectile_OnHit = 1010,
        Nightmare_2_Tornado_OnDie = 1011,


        DeathKnight_SpinTrail_OnDie = 1012,


        #region Weapon VFXs

        /// <summary>
        /// The Weapon VFXs region spans 2000..2006; the region marker has no effect on values.
        /// </summary>
        WP_Cleaver_GroundCrack = 2000,
        WP_Cleaver_GroundCrack01 = 2001,
        WP_Cleaver_GroundCrack02 = 2002,

        Item_StompingBoot_GroundCrack = 2003,
        Item_StompingBoot_GroundCrack_1 = 2004,
        Item_StompingBoot_GroundCrack_2 = 2005,
        Item_StompingBoot_GroundCrack_3 = 2006,

        #endregion

        /// <summary>
        /// 2100..2106 follow the region; CHEST_PROP (2106) is a separate id from Chest_1 (500).
        /// </summary>
        Trap_Falling_RBD = 2100,
        Trap_Falling_Wood_RBD = 2101,
        Item_BurningBarrel_Boss_01 = 2102,
        CrackSmallScale = 2103,
        BossCrack01 = 2104,
        BossCrack02 = 2105,
        CHEST_PROP = 2106,
        Item_BombExplo = ItemBombExplo,
    }
}
