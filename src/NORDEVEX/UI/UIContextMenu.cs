/*
 * Builds and runs the Sell and Upgrade menu for an item in the character's bag grid or on the
 * temporary shelf. A caller first passes the wanted buttons and prices to BuildContents, then
 * calls ShowContextMenu, and enables the buttons with UpdateInteractableListButtons when the menu
 * may be used. The inventory services come lazily from the shared VContainer scope on the first
 * build. A button's action looks the item up again in the bag grid when it runs. Selling removes
 * the item from the bag or the shelf, and upgrading hands the item to the combine action.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The menu of an item in the bag or on the temporary shelf: sell it for its sell price, or
    /// upgrade it (anvil upgrade, or combine with a matching item) when the player can pay. The
    /// object stays active so Instance is set in Awake; the root child is what shows and hides.
    /// </summary>
    public class UIContextMenu : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, and cleared on destroy only when it still points at this menu, so a newer
        /// menu is kept.
        /// </summary>
        public static UIContextMenu Instance { get; private set; }

        [SerializeField] private GameObject root;
        [SerializeField] private UIContextMenuButton buttonPrefab;
        [SerializeField] private Transform container;

        private readonly List<UIContextMenuButton> _listBtn = new List<UIContextMenuButton>();
        private IInventoryManager _inventoryManager;
        private IInventoryActionManager _inventoryActionManager;
        private IInventoryHighlighter _highlighter;
        private ICharacterActor _characterActor;
        private IInventoryTemporary _inventoryTemporary;
        private ITooltip _tooltip;

        public List<UIContextMenuButton> ListBtn => _listBtn;

        /// <summary>
        /// Without a root set, the whole object is shown and hidden.
        /// </summary>
        private GameObject Root => root != null ? root : gameObject;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        private void Resolve()
        {
            // Services are resolved only once, on the first BuildContents, and the inventory
            // manager's presence stands for all of them.
            if (_inventoryManager != null) return;
            var scope = CoreLifetimeScope.SharedContainer;
            _inventoryManager = scope.Resolve<IInventoryManager>();
            _inventoryActionManager = scope.Resolve<IInventoryActionManager>();
            _highlighter = scope.Resolve<IInventoryHighlighter>();
            _characterActor = scope.Resolve<ICharacterActor>();
            _inventoryTemporary = scope.Resolve<IInventoryTemporary>();
            _tooltip = scope.Resolve<ITooltip>();
        }

        /// <summary>
        /// upgradePrice is int.MaxValue when combining is turned off, which leaves the combine
        /// entry disabled; an upgradeable item (the anvil) upgrades for free either way.
        /// </summary>
        public void BuildContents(List<TooltipBuilder.ContextButton> buttons, int sellPrice, int upgradePrice, InstancedItem item)
        {
            Resolve();
            // Buttons from the last item are destroyed before the new ones are made.
            Clear();
            foreach (var type in buttons)
            {
                // Buttons go under the container when one is set, else under the root.
                var button = Instantiate(buttonPrefab, container != null ? container : Root.transform);
                button.name = type.ToString();
                switch (type)
                {
                    case TooltipBuilder.ContextButton.Sell:
                        var sellText = TranslationUtil.GetTermTranslationSafe("Button_ContextMenu_Sell", "Sell");
                        // The lambda captures this item and price, so the button keeps acting on
                        // the item it was built for.
                        button.Setup($"{sellText} +{sellPrice}", true, () => Sell(item, sellPrice));
                        break;
                    case TooltipBuilder.ContextButton.Upgrade:
                        var upgradeText = TranslationUtil.GetTermTranslationSafe(
                            item.ItemData.isUpgradeable ? "Button_ContextMenu_Upgrade" : "Button_ContextMenu_Combine",
                            item.ItemData.isUpgradeable ? "Upgrade" : "Combine");
                        // The && conditions bind first, so an upgradeable item is always enabled,
                        // and a combine needs a real price, enough gold and a match for the item
                        // to combine with.
                        var canUpgrade = item.ItemData.isUpgradeable || upgradePrice != int.MaxValue
                            && _inventoryManager.CheckEnoughPrice(upgradePrice) && _inventoryManager.IsCanCombine(2, item);
                        // The price shows only for a combine that has a price, for example
                        // "Combine -50"; an upgradeable item shows just its text.
                        var label = upgradePrice != int.MaxValue && !item.ItemData.isUpgradeable ? $"{upgradeText} -{upgradePrice}" : upgradeText;
                        button.Setup(label, canUpgrade, () => Upgrade(item));
                        break;
                }

                // Every button starts disabled, even one whose action is allowed, until
                // UpdateInteractableListButtons enables the list.
                button.SetInteractable(false);
                _listBtn.Add(button);
            }
        }

        public void ShowContextMenu()
        {
            // A menu with no buttons stays hidden.
            Root.SetActive(_listBtn.Count > 0);
        }

        public void Hide()
        {
            Root.SetActive(false);
        }

        public void SetButtonSelected(UIContextMenuButton selected)
        {
            foreach (var button in _listBtn)
            {
                button.SetSelected(button == selected);
            }
        }

        public void UpdateInteractableListButtons(bool interactable)
        {
            foreach (var button in _listBtn)
            {
                button.SetInteractable(interactable);
            }
        }

        /// <summary>
        /// The menu closes before the item goes, while the highlighter still knows the item.
        /// </summary>
        private void Sell(InstancedItem item, int sellPrice)
        {
            var placedItem = FindPlacedItem(item);
            // The item must still be in the bag grid or be the shelf's current item; otherwise the
            // click does nothing.
            if (placedItem == null && _inventoryTemporary.InstancedItem != item) return;

            _highlighter.ActiveContextMenu(false);
            Hide();
            _tooltip.Hide(true);

            if (placedItem != null)
            {
                // Gold is only added for an item sold from the bag, and equipment is processed
                // again after it leaves the grid.
                _characterActor.AddGold(sellPrice, true);
                placedItem.InventoryGrid.RemoveItem(placedItem);
                _inventoryManager.ProcessEquipWeapon(true);
            }
            else
            {
                // A shelf item is removed through the shelf with a delay of 0; no gold is added
                // here.
                _inventoryTemporary.RemoveItem(_inventoryTemporary.CurrentGridPlaceItem, 0f, true);
            }
        }

        private void Upgrade(InstancedItem item)
        {
            var placedItem = FindPlacedItem(item);
            // Only items in the bag grid can be upgraded; shelf items do nothing.
            if (placedItem == null) return;

            _highlighter.ActiveContextMenu(false);
            Hide();
            _inventoryActionManager.BeginCombineAction(placedItem);
        }

        private GridPlacedItem FindPlacedItem(InstancedItem item)
        {
            var grid = _inventoryManager.CharacterInventoryGrid.GetComponent<InventoryGrid>();
            // Items are matched by reference to the same InstancedItem, and the result is null
            // when none matches.
            return grid.AllPlacedItems().FirstOrDefault(x => x.InstancedItem == item);
        }

        private void Clear()
        {
            foreach (var button in _listBtn)
            {
                // Buttons already destroyed elsewhere are skipped.
                if (button != null) Destroy(button.gameObject);
            }

            _listBtn.Clear();
        }
    }
}
