/*
 * Numbers muzzles in blocks: the first entries run 1 to 5, then blocks start at 10 and 20. none
 * and Invalid are aliases of None, 0.
 */
namespace NORDEVEX
{
    public enum MuzzleID
    {
        None,
        ShadowMissile,
        SoulMage_SwordWave,
        UndeadWitch_Fireball,
        DC_Reaper_Crimsonfire,
        EyeballCreep_LaserBeam_Spark,
        /// <summary>
        /// Wand_SimpleBullet is 10, so Wand_HolyCross is 13.
        /// </summary>
        Wand_SimpleBullet = 10,
        Wand_IceShard,
        Wand_FieryBullet,
        Wand_HolyCross,
        /// <summary>
        /// Throw_Hammer is 20, and the block ends with Dark_Keeper at 28.
        /// </summary>
        Throw_Hammer = 20,
        Cannon,
        StaffOfFire,
        CrystalStaff,
        Wand5_FlameSmoke,
        Throwing4,
        Throw_Axe_1,
        Alchemy_Launcher,
        Dark_Keeper,
        none = None,
        Invalid = None
    }
}
