using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// An item on the armory table. A locked item shows its lock and, in its tooltip, what it
    /// costs to unlock. The tier shown can be stepped up and down to preview the item's stats,
    /// unless the item has a fixed tier.
    /// </summary>
    public class ArmoryPlaceItem : GridPlacedItem
    {
        [SerializeField] private GameObject lockObject;

        private bool _isLocked;
        private Requirement _requirement;

        public bool IsLocked => _isLocked;
        public Requirement Requirement => _requirement;
        public bool FixedTier => _itemData.tierSetting.fixedTierItem;

        /// <summary>
        /// The item's model comes with the inventory's GridItemController; on the table it is
        /// replaced by an ArmoryGridItemController, so the mouse works the armory way.
        /// </summary>
        public override void Setup(InventoryItemData itemData, InstancedItem instancedItem, InventoryGrid inventoryGrid, Vector2Int gridOrigin,
            Vector3 positionOffset, Dir direction)
        {
            base.Setup(itemData, instancedItem, inventoryGrid, gridOrigin, positionOffset, direction);
            if (_itemController != null && !(_itemController is ArmoryGridItemController))
            {
                var armoryController = _itemController.gameObject.AddComponent<ArmoryGridItemController>();
                armoryController.TakeOver(_itemController);
                Destroy(_itemController);
                _itemController = armoryController;
            }
        }

        public void SetLockState(bool isLocked, Requirement requirement)
        {
            _isLocked = isLocked;
            _requirement = requirement;
            RefreshLockState();
        }

        public void RefreshLockState()
        {
            if (lockObject != null) lockObject.SetActive(_isLocked);
        }

        public bool IncreaseTier(bool updateGridColor)
        {
            if (FixedTier || _instancedItem.IsMaxTier) return false;
            _instancedItem.TierModifier++;
            OnTierChanged(updateGridColor);
            return true;
        }

        public bool DecreaseTier(bool updateGridColor)
        {
            if (FixedTier || _instancedItem.IsMinTier) return false;
            _instancedItem.TierModifier--;
            OnTierChanged(updateGridColor);
            return true;
        }

        private void OnTierChanged(bool updateGridColor)
        {
            if (updateGridColor) _inventoryGrid.RefreshPlacedItem(this);
            ShowArmoryTooltip();
        }

        public void ShowArmoryTooltip()
        {
            var tooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomTooltipManager>();
            tooltipManager.GetTooltip().ShowTooltip<GridPlacedItem>(BuildTooltip, this);
        }

        protected override void BuildTooltip(TooltipBuilder builder)
        {
            base.BuildTooltip(builder);
            // An exhibit on the table is neither sold nor combined: its tooltip has no buttons.
            builder.AddItem(_instancedItem, true);
            if (!_isLocked) return;

            builder.AddSpacer(16);
            builder.AddLine(TranslationUtil.GetTermTranslationSafe("UI_Armory_Requirement"), UILineStyle.Subtitle);
            if (_requirement.material1 > 0) builder.AddLine(TranslationUtil.GetTermTranslationSafe("UI_Armory_Material1"), _requirement.material1, UILineStyle.Default);
            if (_requirement.material2 > 0) builder.AddLine(TranslationUtil.GetTermTranslationSafe("UI_Armory_Material2"), _requirement.material2, UILineStyle.Default);
            var description = _requirement.conditionUnlockItem.description;
            if (_requirement.conditionUnlockItem.conditionUnlock != ConditionUnlock.None && !string.IsNullOrEmpty(description))
            {
                builder.AddLine(TranslationUtil.GetTermTranslationSafe(description, description), UILineStyle.Description);
            }
        }
    }
}
