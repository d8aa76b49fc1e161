using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Explicit values 0..16. Stored data uses these numbers, so new stats should take 17 and up.
    /// </summary>
    public enum DynamicStatID
    {
        None = 0,
        WeaponCount=1,
        UniqueWeaponCount=2,
        ItemCount=3,
        AccessoryCount=4,
        InventorySlotCount=5,
        InventorySlotFreeCount=6,
        ItemCountByCategory=7,
        StatConversion=8,
        ExtraWeaponCount=9,
        TieredWeaponCount=10,
        TieredItemCount=11,
        TieredAccessoryCount=12,
        KillCount = 13,
        OverHeal = 14, 
        NewInventorySlotCount = 15,
        TakeDamaged = 16
    }
}
