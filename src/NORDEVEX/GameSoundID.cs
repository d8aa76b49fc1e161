/*
 * Lists every sound cue the game can request as a named integer, grouped into numeric bands so a
 * value alone shows its family: interface cues below 1000, effects from 1000, elite enemy cues
 * from 2000, and environment and later general cues from 3000. Every member carries an explicit
 * value, so reordering or inserting lines never renumbers existing cues; only the chosen number
 * matters. The last member aliases the zero entry under a second name.
 */
namespace NORDEVEX
{
    /// <summary>
    /// The backing type is stated as int, so casting any stored integer back to this type succeeds,
    /// even for numbers with no named member.
    /// </summary>
    public enum GameSoundID : int
	{
        // UI -----------
        none = 0,
        ui_level_up = 1,
        ui_gameover = 2,
        ui_floor_clear = 3,
        ui_list_hover = 4,
        ui_list_click = 5,
        ui_button_click = 6,
        ui_button_hover = 7,
        ui_button_error = 8,
        ui_powerup_item_click = 9,
        ui_monolith_click = 10,
        ui_statue_click = 11,
        /// <summary>
        /// Numbering jumps from 11 to 20 here, leaving 12 to 19 free for further cues of this first
        /// group.
        /// </summary>
        ui_screen_switch = 20,
        ui_screen_inv_switch = 21,

        // Starting Selection
        /// <summary>
        /// Click on character, use in character select map
        /// </summary>
        ui_starting_selection_click = 200,
        /// <summary>
        /// Hover on character, use in character select map
        /// </summary>
        ui_starting_selection_hover = 201,
        /// <summary>
        /// Select a not unlocked character, Used in Hero Selection Map
        /// </summary>
        ui_starting_selection_Error = 202,

        // Item Inventory
        ui_inv_forbidden = 500,
        /// <summary>
        /// Inventory cues run from 500 to 511 in steps of one, then jump to 520 for the level-up
        /// button and to 530 for the reroll and next-floor buttons.
        /// </summary>
        ui_inv_item_hover = 501,
        ui_inv_item_select = 502,
        ui_inv_item_drag_start = 503,
        ui_inv_item_drag_end = 504,
        ui_inv_item_rotate = 505,
        ui_inv_item_put_down = 506,
        ui_inv_item_menu_open = 507,
        ui_inv_item_menu_close = 508,
        ui_inv_item_menu_hover = 509,
        ui_inv_item_menu_click = 510,
        ui_inv_item_highlight = 511,
        /// <summary>
        /// Hover on LevelUp button UI.
        /// </summary>
        ui_inv_levelup_button_hover = 520,
        /// <summary>
        /// Click on LevelUp button UI.
        /// </summary>
        ui_inv_levelup_button_click = 521,
        /// <summary>
        /// Click on ReRoll Shop button UI.
        /// </summary>
        ui_inv_reroll_shop = 530,
        /// <summary>
        /// Each error entry sits one above its click entry (530 to 531, 532 to 533), so each pair
        /// stays adjacent in value.
        /// </summary>
        ui_inv_reroll_shop_error = 531,
        /// <summary>
        /// Click on ReRoll LevelUp button UI.
        /// </summary>
        ui_inv_reroll_levelup = 532,
        ui_inv_reroll_levelup_error = 533,
        /// <summary>
        /// Click on NextFloor button UI.
        /// </summary>
        ui_inv_nextfloor = 534,

        /// <summary>
        /// A single entry occupies the 600 band, so 601 to 699 are free.
        /// </summary>
        ui_consumable_potion_1 = 600,

        /// <summary>
        /// 700 and 701 form the upgrade band; 702 up to 797 stay free below the shop entries.
        /// </summary>
        ui_upgradeable_ArcaneAnvil = 700,
        ui_upgradeable_failure = 701,

        // Shop Buy Item
        ui_shop_item_unlock = 798,
        /// <summary>
        /// Lock and unlock take 798 and 799 so the other shop entries can start at 800. The shop
        /// band ends at 803 and the menu entries begin at 804 with no gap, so a new shop cue cannot
        /// take 804.
        /// </summary>
        ui_shop_item_lock = 799,
        ui_shop_item_hover = 800,
        ui_shop_item_purchase = 801,
        ui_shop_item_purchase_failure = 802,
        ui_shop_item_sell = 803,

        // MenuScreen
        ui_main_menu_hover = 804,
        /// <summary>
        /// Menu entries run from 804 to 810 directly after the shop entries, so the two groups
        /// share one unbroken run from 798 to 810.
        /// </summary>
        ui_main_menu_click = 805,
        ui_show_entrance_floor = 806,
        ui_click_enter_gate = 807,
        ui_difficulty_Selected = 808,
        ui_character_class_selection_hover = 809,
        ui_character_class_selection_click = 810,

        /// <summary>
        /// Armory purchase cues take 850 to 852, in their own band above the menu run.
        /// </summary>
        ui_armory_shop_item_purchase = 850,
        ui_armory_shop_item_purchase_failure = 851,
        ui_armory_shop_item_to_chest = 852,

        /// <summary>
        /// The two swoosh entries take 900 and 901.
        /// </summary>
        ui_swoosh_1 = 900,
        ui_swoosh_2 = 901,

        // Upgrade Character Permanent Stat
        ui_Upgrade_Character_purchase = 950,
        /// <summary>
        /// Permanent-upgrade cues take 950 to 952, and 953 to 999 remain free below the effect
        /// band.
        /// </summary>
        ui_Upgrade_Character_hover = 951,
        ui_Upgrade_Character_click = 952,


        //SFX 1000 base
        sfx_enemy_hit = 1000, 
        /// <summary>
        /// Effect cues count up by one from 1000 with no gaps through 1032 at the dodge entry, so
        /// the next free effect number is 1033.
        /// </summary>
        sfx_collect_crystal = 1001,
        sfx_hero_hurt = 1002,
        sfx_wood_break = 1003,
        sfx_hero_restorehp = 1004,
        sfx_collect_gold = 1005,
        sfx_bomb_explode = 1006,
        sfx_hero_falldown = 1007,
        sfx_urn_break = 1008,
        sfx_elevator_up = 1009,
        sfx_pickup_inv_up = 1010,
        sfx_pickup_invulnerable = 1011,
        sfx_hero_lifesteal = 1012,
        sfx_chest_drop = 1013,
        sfx_clock_ticking = 1014,
        sfx_chest_opening = 1015,
        sfx_killall = 1016,
        sfx_pickup_passive = 1017,
        sfx_magnet = 1018,
        sfx_pickup_metacurrency = 1019,
        sfx_enemy_boom_explosion = 1020,
        sfx_fire_staff_of_fire = 1021,
        sfx_hero_start_revive = 1022,
        sfx_hero_revive = 1023,
        sfx_character_forcus = 1024,
        sfx_character_Confirm = 1025,
        sfx_monolith_enter = 1026,
        sfx_elite_succubus_die = 1027,
        sfx_elite_succubus_attack_projectile = 1028,
        sfx_elite_succubus_attack_charge = 1029,
        sfx_flame_thrower = 1030,

        sfx_hero_hurt_energyshield = 1031,
        /// <summary>
        /// When dash is enabled, arrow launch, etc
        /// </summary>
        sfx_hero_dodge = 1032,

        //Elite 2000 base
        sfx_elite_gazer_die = 2000,
        /// <summary>
        /// Elite cues run from 2000 to 2005, so the next free value in this band is 2006.
        /// </summary>
        sfx_elite_demon_brute_slash = 2001,
        sfx_elite_demon_brute_die = 2002,
        sfx_elite_deathknight_loop = 2003,
        sfx_elite_REAPER_ScytheProjectile_loop = 2004,
        sfx_elite_Reaper_ScytheProjectile_slash = 2005,

        //Environment 3000 base
        sfx_falling_lamp_stone = 3000,
        /// <summary>
        /// Environment cues run from 3000 to 3004.
        /// </summary>
        sfx_falling_lamp_wood = 3001,
        sfx_fire_firetrap = 3002,
        sfx_falling_active = 3003,
        sfx_liquid_poison = 3004,

        /// <summary>
        /// From 3005 on, entries keep counting up by one inside the 3000 band with no sub-band of
        /// their own and end at 3047, so the next free number here is 3048.
        /// </summary>
        RangedWeaponFlameThrow = 3005,
        Fire = 3006,
        ArmoryNoticeGateLocker = 3007,
        ArmoryUnlockAchieved = 3008,
        MenuScrollItem = 3009,
        MenuSelectConfirm = 3010,
        HeroInvulnerable = 3011,
        LevelUp = 3012,
        XPAugmentOpen = 3013,
        CharacterHealed = 3014,
        Dodge = 3015,
        ShieldBlock = 3016,
        HeroHurt = 3017,
        MetaCurrencyAdded = 3018,
        WeaponHitEnemy = 3019,
        Inventory_Pick = 3020,
        hover_01 = 3021,
        LifeStealSuccessNoFanfare = 3022,
        UICheckpoint = 3023,
        EarnGold = 3024,
        ExitGate = 3025,
        UpgradeSlot = 3026,
        ButtonSelect = 3027,
        CloseBox = 3028,
        UIItemChange = 3029,
        StatPanel_Button_Hover = 3030,
        SELECT = 3031,
        CONFIRM = 3032,
        UI_Error_Small_1 = 3033,
        MenuHover = 3034,
        MenuSelect = 3035,
        UIUpgrade = 3036,
        MenuNewItem = 3037,
        ClickUI = 3038,
        UI_ItemToggleON01 = 3039,
        UI_ItemToggleOFF01 = 3040,
        Hover = 3041,
        NextStageBtnClick = 3042,
        GenericError = 3043,
        GenericRoll = 3044,
        Sound_UIClose = 3045,
        Sound_UIInteract = 3046,
        Sound_UIConfirm = 3047,
        /// <summary>
        /// None holds the same value as none (0). ToString or Enum.GetName on 0 may therefore
        /// return either name, and a switch cannot list both as separate case labels.
        /// </summary>
        None = none,
    }
}
