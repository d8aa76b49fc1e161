/*
 * Numbers passive ids implicitly from MaxHealth 0 to GetSilverWhenSoldItem 27. There is no None
 * member, so the default value 0 is MaxHealth.
 */
namespace NORDEVEX
{
    public enum PassiveID
    {
        MaxHealth,
        Damage,
        Armor,
        MoveSpeed,
        AttackSpeed,
        Vitality,
        LifeSteal,
        Recovery,
        Luck,
        ResourceGain,
        ExpGain,
        HealthGainPerFloor,
        GoldStartGame,
        ItemPrice,
        PriceConsumableItems,
        FreeReroll,
        MoreInventorySpace,
        PickupRange,
        WeaponTierStarting,
        DashCooldown,
        SellingPriceIncrease,
        MeleePower,
        ProjectilePower,
        MagicPower,
        ExtraTemporarySlot,
        MaterialDropChance,
        SmallPouch,
        /// <summary>
        /// Members added after this one take 28 onward and leave earlier numbers unchanged.
        /// </summary>
        GetSilverWhenSoldItem,
    }
}
