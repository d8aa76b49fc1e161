using System;
using UnityEngine;
using Random = UnityEngine.Random;


namespace NORDEVEX
{
    /// <summary>
    /// None is the default value (0) and does not appear among the documented states.
    /// </summary>
    // The shop screen runs ItemManagement/ItemCombining/SelectingLevelUpSlots/ItemAnimating; the other names for those states are aliases, and the remaining states are never entered.
    public enum InventoryState
    {
        None,
        /// <summary>
        /// Normal state, Player can use inventory to equip/unequip items,
        /// use potion items or discard their items.
        /// </summary>
        Normal,

        /// <summary>
        /// Activated when Player selected a pair of item that can be combined 
        /// </summary>
        Combine,

        /// <summary>
        /// State become activated after Player successfully combine a set of item 
        /// </summary>
        LevelUp,

        /// <summary>
        /// Activated when Player selected an item that cannot be combine. 
        /// </summary>
        Animation,
        Transfer,
        Reroll,
        Expired,
        Locked,
        Loot,
        LootGrid,
        Crafting,
        NONE = None,
        ItemManagement = Normal,
        InventoryShop = Normal,
        SHOP = Normal,
        Buying = Normal,
        Opened = Normal,
        ItemCombining = Combine,
        Combing = Combine,
        Enhancement = Combine,
        SelectingLevelUpSlots = LevelUp,
        Picking = LevelUp,
        ItemAnimating = Animation
    }

    /// <summary>
    /// Placement request for one inventory item: grid cell, facing, and rarity.
    /// </summary>
    public struct InsertItemInfo 
    {
        public InventoryItemData itemData;

        public Vector2Int insertPosition;

        public Dir itemDir;

        public ItemRarity itemRarity;
    }

    /// <summary>
    /// Effects an item can trigger on hit; None (0) means no effect.
    /// </summary>
    public enum ItemGivingOnHitID
    {
        None,
        
        Gold,

        MoreGoldWhenKill, 
        
        PoisonCloud,
        MarkEnemyWhenHit,
        GainGoldWhenHit = Gold
    }
}
