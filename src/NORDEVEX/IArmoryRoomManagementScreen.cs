/*
 * Armory screen contract. It shows and hides the screen, exposes the shop grid, highlighter,
 * preview data and the chest and VFX objects, and checks and performs item unlocks. Unlocks are
 * reported through an OnUnlockItem event that carries an ItemID.
 */
using System;
using TrailsFX;
using UnityEngine;

namespace NORDEVEX
{
    public interface IArmoryRoomManagementScreen
    {
        ArmoryShopGrid ArmoryShopGrid { get; }
        void ShowScreen();

        void HideScreen();

        Transform ItemShopPosition { get; set; }
        GameObject Chest { get; set; }
        GameObject ChestVFX { get; set; }
        GameObject TableVFX { get; set; }
        bool ArmoryTableActivated { get; set; }
        GameObject PreviewItem { get; set; }
        TrailEffect VFXTrailItemMoveToChest { get;  }
        /// <summary>
        /// There are two separate scale ratios: one for general preview items and one for weapons.
        /// </summary>
        float RatioScalePreviewItem { get; }
        float RatioScalePreviewWeaponItem { get; }
        ArmoryItemRoundButton ArmoryItemRoundButton { get; }

        /// <summary>
        /// The parameterless overload and the ArmoryPlaceItem overload both return a bool.
        /// </summary>
        bool CheckConditionUnlockItem();
        bool CheckConditionUnlockItem(ArmoryPlaceItem item);
        ArmoryPreviewItemData ArmoryPreviewItemData { get; }
        bool CanMove { get; }
        IArmoryShopHighlighter Highlighter { get; }
        Vector2Int GridSize { get; }
        event Action<ItemID> OnUnlockItem;
        void CheckUnlockItem();
        TypeItemList CurrentTypeItemList { get; }
        Mesh GetMeshOverride(InventoryItemData itemData);
        ItemShowArmoryManifest ItemShowArmoryManifest { get; }
    }
}
