/*
 * Defines an impact record (a type and a float3 location) and the short-backed ImpactType enum.
 * Its values start explicit blocks at 10, 20 and 30 and then count up implicitly.
 */
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct ImpactPoint
    {
        public ImpactType impactType;
        public float3 location;
    }

    public enum ImpactType : short
    {
        None,
        NormalHit,
        /// <summary>
        /// This starts a block at 10: IceHit_1 is 11, IceHit_2 12, WandHit_2 13,
        /// Flail_Spike_Explode 14 and Arrow_Crit_Hit 15.
        /// </summary>
        WandHit_1 = 10,
        IceHit_1,
        IceHit_2,
        WandHit_2,
        Flail_Spike_Explode,
        Arrow_Crit_Hit,
        /// <summary>
        /// ThrowHammerHit_1 is 20 and ThrowHammerHit_NoHammer_1 is 21.
        /// </summary>
        ThrowHammerHit_1 = 20,
        ThrowHammerHit_NoHammer_1,
        /// <summary>
        /// From 30 every member is numbered implicitly, so ThrowAxe1 is 43, SingleHit 44 and Strong
        /// 67. Inserting a member anywhere in this run shifts every later value.
        /// </summary>
        FireHit_1 = 30,
        HolyBoltHit,
        CrossWand,
        SawbladeLauncher,
        CrystalStaff,
        Gold,
        HolyHit,
        SniperCrossbowHit,
        DropMoreGoldWhenKillNormalEnemy,
        DropMoreGoldWhenKillEliteEnemy,
        IceCrossbow,
        PoisonCloud,
        ThrowingDaggerHit,
        ThrowAxe1,
        
        SingleHit,
        Contact,
        ProjectileHitImpact_01,
        PassImpact,
        Slash,
        Type1,
        Standard,
        Spark,
        ONE_P_Z,
        NoImpact,
        PierceOnly,
        PropNonAlert,
        Piercing,
        Medium,
        Bounce,
        DespawnBySurface,
        Plunge,
        MELEE,
        Meele,
        SMALL,
        DieChipDrop,
        MarkedEnemyProcRequest,
        Worst,
        Strong,
        /// <summary>
        /// These aliases share 38 and 39 with the gold-drop members, so they compare equal to them,
        /// and ToString may print either name.
        /// </summary>
        GoldStealerWeaponProcEnemyKilled = DropMoreGoldWhenKillNormalEnemy,
        GoldStealerWeaponProcEliteKilled = DropMoreGoldWhenKillEliteEnemy,
    }
}
