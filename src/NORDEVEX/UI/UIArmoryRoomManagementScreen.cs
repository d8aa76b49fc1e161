/*
 * Runs the armory table screen and also acts as its tooltip manager. Showing the screen lays the
 * configured armory items onto the shop grid, filtered by the item filter and by the locked or
 * unlocked choice. Selecting an item through CurrentItemData swaps the 3D preview above the table
 * and updates the round unlock button. A click on that button checks the material and condition
 * rules, then pays, unlocks, plays feedback and refreshes the grid or the tooltip. Showing, hiding
 * and the right-click in Update all clear the selection through ReleaseSelection, which ends by
 * setting CurrentItemData to null.
 */
using System;
using System.Collections.Generic;
using TrailsFX;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The armory table screen (and its tooltip manager). Showing it lays the armory manifest's
    /// items on the table grid, locked or unlocked (CurrentTypeItemList None shows both). The item
    /// in the tooltip floats as a preview above the table; a selected locked item can be unlocked
    /// with the round button when its materials and condition are met. A right click drops the
    /// selection.
    /// </summary>
    public class UIArmoryRoomManagementScreen : MonoBehaviour, IArmoryRoomManagementScreen, IArmoryRoomTooltipManager
    {
        /// <summary>
        /// Swaps the mesh of an item's preview by item ID; GetMeshOverride uses the first entry
        /// that matches.
        /// </summary>
        [Serializable]
        public class MeshOverride
        {
            public ItemID itemID;
            public Mesh mesh;
        }

        [SerializeField] private GameObject root;
        [SerializeField] private ArmoryShopGrid armoryShopGrid;
        [SerializeField] private ArmoryItemRoundButton armoryItemRoundButton;
        [SerializeField] private UIItemInfo tooltip;
        /// <summary>
        /// Lock shows only locked items, Unlock only unlocked ones, and None shows both.
        /// </summary>
        [SerializeField] private TypeItemList typeItemList = TypeItemList.None;
        [SerializeField] private float delayShow = 0.3f;

        [Header("Preview")]
        [SerializeField] private ArmoryPreviewItemData armoryPreviewItemData;
        [SerializeField] private float ratioScalePreviewItem = 1f;
        [SerializeField] private float ratioScalePreviewWeaponItem = 1f;
        [SerializeField] private List<MeshOverride> meshOverrides = new List<MeshOverride>();
        [SerializeField] private TrailEffect vfxTrailItemMoveToChest;
        [SerializeField] private ItemShowArmoryManifest itemShowArmoryManifest;

        private bool _isShown;
        private ArmoryPlaceItem _currentItemData;
        private ISoundPlayer _soundPlayer;

        public event Action<ItemID> OnUnlockItem;

        #region IArmoryRoomManagementScreen
        public ArmoryShopGrid ArmoryShopGrid => armoryShopGrid;
        /// <summary>
        /// Parent of the preview; while it is null no preview is made.
        /// </summary>
        public Transform ItemShopPosition { get; set; }
        public GameObject Chest { get; set; }
        public GameObject ChestVFX { get; set; }
        public GameObject TableVFX { get; set; }
        /// <summary>
        /// While it is false, the next ShowScreen stores the activation and turns off the table
        /// VFX.
        /// </summary>
        public bool ArmoryTableActivated { get; set; } = true;
        public GameObject PreviewItem { get; set; }
        public TrailEffect VFXTrailItemMoveToChest => vfxTrailItemMoveToChest;
        public float RatioScalePreviewItem => ratioScalePreviewItem;
        public float RatioScalePreviewWeaponItem => ratioScalePreviewWeaponItem;
        public ArmoryItemRoundButton ArmoryItemRoundButton => armoryItemRoundButton;
        public ArmoryPreviewItemData ArmoryPreviewItemData => armoryPreviewItemData;
        public bool CanMove => _isShown;
        public IArmoryShopHighlighter Highlighter => armoryShopGrid.ArmoryShopHighlighter;
        public Vector2Int GridSize => armoryShopGrid.GetSizeInventory();
        public TypeItemList CurrentTypeItemList => typeItemList;

        public ItemShowArmoryManifest ItemShowArmoryManifest
        {
            get
            {
                // When no manifest is set in the inspector, it is loaded from Resources on first
                // use and kept.
                if (itemShowArmoryManifest == null)
                    itemShowArmoryManifest = Resources.Load<ItemShowArmoryManifest>("Manifests/ItemShowArmoryManifest");
                return itemShowArmoryManifest;
            }
        }
        #endregion

        #region IArmoryRoomTooltipManager
        public bool IsShowingTooltip { get; set; }
        public bool LockTooltip { get; set; }
        public float DelayShow { get => delayShow; set => delayShow = value; }
        public bool MouseEnter { get; set; }
        /// <summary>
        /// Null when nothing is selected or when the selected item's controller is not an armory
        /// controller.
        /// </summary>
        public ArmoryGridItemController ArmoryGridItemController => _currentItemData != null ? _currentItemData.ItemController as ArmoryGridItemController : null;

        /// <summary>
        /// Setting the item shown in the tooltip replaces the preview above the table and shows
        /// the unlock button for a locked item.
        /// </summary>
        public ArmoryPlaceItem CurrentItemData
        {
            get => _currentItemData;
            set
            {
                // Setting the same item again returns early, so its preview is not destroyed and
                // made anew.
                if (_currentItemData == value) return;
                _currentItemData = value;
                SpawnPreview(value);
                UpdateRoundButton();
            }
        }

        public ITooltip GetTooltip() => tooltip;
        #endregion

        private void Awake()
        {
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            armoryItemRoundButton.OnClick += CheckUnlockItem;
            armoryItemRoundButton.Hide();
            if (root != null) root.SetActive(false);
        }

        private void OnDestroy()
        {
            armoryItemRoundButton.OnClick -= CheckUnlockItem;
        }

        private void Update()
        {
            // A right click only drops the selection while the screen is shown and the tooltip is
            // locked to an item.
            if (_isShown && LockTooltip && Input.GetMouseButtonDown(1))
            {
                ReleaseSelection();
            }
        }

        public void ShowScreen()
        {
            _isShown = true;
            if (root != null) root.SetActive(true);
            if (!ArmoryTableActivated)
            {
                ArmoryTableActivated = true;
                DataManager.Instance.SaveKeyHadActivateArmoryTable(true);
                if (TableVFX != null) TableVFX.SetActive(false);
            }
            PopulateGrid();
        }

        public void HideScreen()
        {
            _isShown = false;
            // The selection is released before the grid is cleared, so the preview and the button
            // no longer point at items that are about to be removed.
            ReleaseSelection();
            armoryShopGrid.ClearGrid();
            if (root != null) root.SetActive(false);
        }

        private void ReleaseSelection()
        {
            LockTooltip = false;
            MouseEnter = false;
            // Clearing the selection through the property setter also destroys the preview and
            // hides the unlock button.
            Highlighter.UnPin();
            Highlighter.Unhighlight();
            if (IsShowingTooltip) tooltip.Hide();
            IsShowingTooltip = false;
            CurrentItemData = null;
        }

        /// <summary>
        /// Lays out the armory manifest's items (those the item filter allows) in manifest order,
        /// each at the first free place; items that no longer fit are left out with a warning.
        /// </summary>
        private void PopulateGrid()
        {
            var gameConfig = DataManager.Instance.GameConfig;
            var itemManifest = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
            // Initialization runs on every show, and the grid is then emptied so items from an
            // earlier showing are not placed twice.
            armoryShopGrid.Initialization();
            armoryShopGrid.ClearGrid();
            foreach (var lockItem in gameConfig.ArmoryManifest.lockItems)
            {
                var itemData = itemManifest.GetItem(lockItem.itemID);
                // Items missing from the item manifest, or refused by the item filter, are skipped
                // without a warning.
                if (itemData == null || !gameConfig.itemFilter.IsValid(itemData)) continue;

                bool isLocked = !DataManager.Instance.IsItemUnlocked(lockItem.itemID);
                if ((typeItemList == TypeItemList.Lock && !isLocked) || (typeItemList == TypeItemList.Unlock && isLocked)) continue;

                // Placement follows manifest order and the first free position, so the order of
                // lockItems decides which items are left out when the table is full.
                var insertPosition = armoryShopGrid.FindInsertPosition(itemData);
                if (insertPosition == null)
                {
                    Debug.LogWarning($"Armory table is full, {lockItem.itemID} left out");
                    continue;
                }

                // Every table item is shown at the lowest rarity its tier settings allow.
                var instancedItem = new InstancedItem(itemData, itemData.tierSetting.MinimumValidRarity());
                var placedItem = armoryShopGrid.PlaceItemWithResult(instancedItem, insertPosition.position, insertPosition.dir, false, false) as ArmoryPlaceItem;
                // The requirement is stored on the placed item so the unlock checks can read its
                // materials and condition later.
                if (placedItem != null) placedItem.SetLockState(isLocked, lockItem.requirement);
            }
        }

        private void SpawnPreview(ArmoryPlaceItem item)
        {
            // Any old preview is always destroyed first, so selecting null or an item without a
            // prefab leaves no preview behind.
            if (PreviewItem != null)
            {
                Destroy(PreviewItem);
                PreviewItem = null;
            }
            if (item == null || ItemShopPosition == null || item.ItemData.gridPrefab == null) return;

            bool isWeapon = item.ItemData is InventoryWeaponData;
            PreviewItem = Instantiate(item.ItemData.gridPrefab, ItemShopPosition);
            // The preview is only looked at: its colliders would take the table's mouse events.
            foreach (var collider in PreviewItem.GetComponentsInChildren<Collider>())
            {
                collider.enabled = false;
            }
            var mesh = GetMeshOverride(item.ItemData);
            var meshFilter = PreviewItem.GetComponentInChildren<MeshFilter>();
            // The override only replaces the first MeshFilter found under the preview.
            if (mesh != null && meshFilter != null) meshFilter.sharedMesh = mesh;

            var preview = PreviewItem.AddComponent<ArmoryPreviewItem>();
            preview.InstancedItem = item.InstancedItem;
            preview.IsWeaponItem = isWeapon;
            // Weapons and other items use separate scale ratios; a ratio of 1 keeps the prefab's
            // size.
            preview.Scale = Vector3.one * (isWeapon ? ratioScalePreviewWeaponItem : ratioScalePreviewItem);
            preview.ArmoryPreviewItemData = armoryPreviewItemData;
        }

        private void UpdateRoundButton()
        {
            if (_currentItemData != null && _currentItemData.IsLocked)
                armoryItemRoundButton.Show(CheckConditionUnlockItem(_currentItemData));
            else
                armoryItemRoundButton.Hide();
        }

        public Mesh GetMeshOverride(InventoryItemData itemData)
        {
            var meshOverride = meshOverrides.Find(x => x.itemID == itemData.ItemID);
            return meshOverride != null ? meshOverride.mesh : null;
        }

        public bool CheckConditionUnlockItem()
        {
            return CheckConditionUnlockItem(_currentItemData);
        }

        /// <summary>
        /// A locked item can be unlocked when the materials are there and its condition is met:
        /// a number of armory items unlocked (of a tag, for the tag condition), or for FinishQuest
        /// the item already rewarded by its quest.
        /// </summary>
        public bool CheckConditionUnlockItem(ArmoryPlaceItem item)
        {
            // Nothing is selected, or the item is already unlocked, so there is nothing to unlock.
            if (item == null || !item.IsLocked) return false;
            var requirement = item.Requirement;
            // Materials are checked before the condition, so missing materials give false whatever
            // the condition is.
            if (!DataManager.Instance.CheckConditionMaterial(requirement.material1, requirement.material2)) return false;

            var condition = requirement.conditionUnlockItem;
            switch (condition.conditionUnlock)
            {
                case ConditionUnlock.CountNumberItemUnlocked:
                    var lockItems = DataManager.Instance.GameConfig.ArmoryManifest.lockItems;
                    // Counts the unlocked items among all armory lock items, not only the ones on
                    // the table; with 4 unlocked and a number of 5 this gives false.
                    return lockItems.FindAll(x => DataManager.Instance.IsItemUnlocked(x.itemID)).Count >= condition.number;
                case ConditionUnlock.CountNumberItemUnlockedByTag:
                    return DataManager.Instance.GetAllItemUnlock(condition.itemTag).Count >= condition.number;
                case ConditionUnlock.FinishQuest:
                    var unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
                    return unlockStatusProvider.IsItemUnlocked(item.ItemData, out _);
                default:
                    // Any other condition type only needs the materials.
                    return true;
            }
        }

        /// <summary>
        /// Unlocks the selected item when its requirement is met: pays the materials, saves the
        /// unlock and raises OnUnlockItem. With a Lock or Unlock list the table is laid out again.
        /// </summary>
        public void CheckUnlockItem()
        {
            var item = _currentItemData;
            // The check runs again here because the button can be clicked after the materials or
            // conditions have changed.
            if (!CheckConditionUnlockItem(item)) return;

            var requirement = item.Requirement;
            // Materials are paid before the unlock is saved, and the item is marked unlocked on
            // the table right away.
            DataManager.Instance.SubMaterial(requirement.material1, requirement.material2);
            DataManager.Instance.UnlockItem(item.ItemData.ItemID);
            item.SetLockState(false, requirement);
            _soundPlayer.PlayUISound(GameSoundID.ArmoryUnlockAchieved);
            if (ChestVFX != null) ChestVFX.SetActive(true);
            OnUnlockItem?.Invoke(item.ItemData.ItemID);

            // With a Lock or Unlock list the item no longer belongs on the table, so the selection
            // is dropped and the grid is built again.
            if (typeItemList != TypeItemList.None)
            {
                ReleaseSelection();
                PopulateGrid();
                return;
            }
            // With both kinds shown the item stays in place, so its tooltip is refreshed and the
            // button is hidden now that it is unlocked.
            item.ShowArmoryTooltip();
            UpdateRoundButton();
        }
    }
}
