/*
 * Drives controller and keyboard focus on the inventory screen, but only in the ItemManagement and
 * ItemCombining states. Each frame it first tracks whether the cursor manager reports mouse
 * control. Leaving the mouse puts the focus back into the bag. Navigation then moves the focus
 * within or between regions, and DelayMove throttles it to one step per delay. All region changes
 * go through SetRegion, which removes the old region's highlight before it stores the new one.
 * Drag state follows the drag handler's events, and Select either raises the drag or combine
 * events or buys the focused offer.
 */
using System;
using System.Collections;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Keyboard and gamepad navigation of the inventory screen. The bag's cells are walked with the
    /// navigation vector; leaving the bag on the left goes to the shop offers, leaving it at the top
    /// to the reroll and next-floor buttons, and leaving it at the bottom to the temporary shelf,
    /// whose own movement then takes over. Select on a bag item starts a drag (or picks the combine
    /// partner while combining); Select on an offer buys it. With the mouse in use nothing moves.
    /// </summary>
    public class InventoryMovement : MonoBehaviour, IInventoryMovement
    {
        /// <summary>
        /// Real-time seconds between two navigation steps; WaitForSecondsRealtime ignores the time
        /// scale, so the delay also holds while game time is scaled or paused.
        /// </summary>
        [SerializeField] private float timeDelayMovement = 0.2f;

        private Region _currentRegion = Region.NONE;
        private UIShopItem3D _currentUIShopItem3D;
        private bool _isHaveHighlightCellObject;
        private SwitchDirection _direction;
        private bool _isMouseStartDrag;
        private bool _isDragging;
        private int _positionYCurrent;
        private bool _usingKey;
        /// <summary>
        /// Starts true, so the first frame reported as keyboard or gamepad counts as a switch away
        /// from the mouse.
        /// </summary>
        private bool _isMouse = true;
        private bool _isMoving;
        /// <summary>
        /// May drift to any integer through Move; EnterShop wraps it back into range.
        /// </summary>
        private int _shopIndex;
        /// <summary>
        /// Kept while the focus is elsewhere, so returning to the bag restores the last cell.
        /// </summary>
        private Vector2Int _currentHighlightCellPosition;

        private IInventoryManager _inventoryManager;
        private ICursorManager _cursorManager;
        private IShopItem3DProvider _shopItem3DProvider;
        private IInventoryTemporary _inventoryTemporary;
        private IInventoryTemporaryMovement _inventoryTemporaryMovement;
        private IInventoryDragDropHandler _dragDropHandler;

        public event Action<bool> eventShopHighlightWithMouse;
        public event Action<bool> eventSetupHighlight;
        public event Action eventStartDrag;
        public event Action eventCheckEventCombine;
        public event Action eventHideTooltip;
        public event Action eventOnController;

        public Region CurrentRegion { get => _currentRegion; set => _currentRegion = value; }
        public UIShopItem3D CurrentUIShopItem3D { get => _currentUIShopItem3D; set => _currentUIShopItem3D = value; }
        public bool IsHaveHighlightCellObject { get => _isHaveHighlightCellObject; set => _isHaveHighlightCellObject = value; }
        public SwitchDirection Direction => _direction;
        public Vector2Int GridSize => Grid != null ? Grid.GetSizeInventory() : Vector2Int.zero;
        public bool IsMouseStartDrag { get => _isMouseStartDrag; set => _isMouseStartDrag = value; }
        public bool IsDragging { get => _isDragging; set => _isDragging = value; }
        public int PositionYCurrent { get => _positionYCurrent; set => _positionYCurrent = value; }
        public float TimeDelayMovement => timeDelayMovement;
        public bool UsingKey { get => _usingKey; set => _usingKey = value; }
        public bool IsMouse => _isMouse;
        public Vector2Int CurrentHighlightCellPosition => _currentHighlightCellPosition;

        /// <summary>
        /// Looked up again on every access, so a replaced bag grid is picked up at once.
        /// </summary>
        private InventoryGrid Grid => _inventoryManager?.CharacterInventoryGrid != null ? _inventoryManager.CharacterInventoryGrid.GetComponent<InventoryGrid>() : null;

        private void Start()
        {
            // Start runs before the first Update, so the dependencies are in place when Update
            // first reads them.
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            _inventoryTemporaryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporaryMovement>();
            _dragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
            // The flags follow the handler's events, so drags started with the mouse also block
            // navigation.
            _dragDropHandler.OnDragStart += _ => _isDragging = true;
            _dragDropHandler.OnDragEnd += () =>
            {
                _isDragging = false;
                _isMouseStartDrag = false;
            };
        }

        /// <summary>
        /// Cells inside the bag put the focus on the bag; cells below it on the temporary shelf.
        /// </summary>
        public void SetCurrentRegionInventory(Vector2Int position)
        {
            var size = GridSize;
            // A cell below the bag moves the focus to the shelf only when the shelf is in use and
            // has positions; otherwise the row is clamped to 0.
            if (position.y < 0 && _inventoryTemporary.UseInventoryTemporaryPosition && _inventoryTemporary.TemporaryPositionData.Count > 0)
            {
                _currentRegion = Region.TemporaryInventory;
                return;
            }

            // For a 5 by 4 bag, (7,-2) with no shelf becomes (4,0). An empty bag clamps everything
            // to (0,0).
            _currentHighlightCellPosition = new Vector2Int(Mathf.Clamp(position.x, 0, Mathf.Max(0, size.x - 1)), Mathf.Clamp(position.y, 0, Mathf.Max(0, size.y - 1)));
            _positionYCurrent = _currentHighlightCellPosition.y;
            _currentRegion = Region.Inventory;
        }

        private void Update()
        {
            var state = _inventoryManager.InventoryState;
            // Outside these states nothing updates, not even the control mode or Direction.
            if (state != InventoryState.ItemManagement && state != InventoryState.ItemCombining)
            {
                return;
            }

            UpdateControlMode();
            // With the keys in use, no region and no menu open is the bag, at the highlighted cell:
            // after the switch from the mouse, and after a key closes an item's menu that the mouse
            // opened (the menu gives back the region it saved, none).
            if (!_isMouse && _currentRegion == Region.NONE && !_inventoryManager.IsShowingContextMenu)
            {
                EnterInventory(_currentHighlightCellPosition);
            }
            // Direction is read every frame in these states, whether the mouse or the keys are in
            // use.
            _direction = UIGetInputRewired.Instance.GetButtonDown("Switch Left") ? SwitchDirection.Left
                : UIGetInputRewired.Instance.GetButtonDown("Switch Right") ? SwitchDirection.Right : SwitchDirection.None;

            // While the mouse is in use or a drag is running, there is no navigation and no
            // Select.
            if (_isMouse || _isDragging)
            {
                return;
            }

            var navigation = Utilities.GetNavigationVector();
            // Holding a direction repeats one step every timeDelayMovement seconds.
            if (navigation != Vector2Int.zero && !_isMoving)
            {
                Move(navigation);
                StartCoroutine(DelayMove(timeDelayMovement));
            }

            // UsingKey swallows the Select that ended a keyboard drop, and clears on the next frame
            // without that press.
            if (UIGetInputRewired.Instance.GetButtonDown("Select") && !_usingKey)
            {
                Select(state);
            }
            else
            {
                _usingKey = false;
            }
        }

        // Switching to the gamepad or keyboard hides the mouse's tooltip and puts the focus on the
        // bag, or on the menu's own keys (InventoryContextMenuMovement) while an item's menu is
        // open; switching back to the mouse drops the controller highlights.
        private void UpdateControlMode()
        {
            var isMouse = _cursorManager.GameControlState == ControlState.Mouse;
            // Acts only on a change of mode, not every frame.
            if (isMouse == _isMouse)
            {
                return;
            }

            _isMouse = isMouse;
            eventShopHighlightWithMouse?.Invoke(isMouse);
            if (isMouse)
            {
                // SetRegion(NONE) takes away the cell, offer and button highlights before the
                // mouse takes over.
                SetRegion(Region.NONE);
                _currentUIShopItem3D = null;
            }
            else
            {
                eventHideTooltip?.Invoke();
                eventOnController?.Invoke();
                if (_inventoryManager.IsShowingContextMenu)
                {
                    _currentRegion = Region.ContextMenu;
                }
                else if (_currentRegion == Region.BuySection)
                {
                    // Only a focused offer sends the focus back to the bag; other regions are
                    // kept.
                    EnterInventory(_currentHighlightCellPosition);
                }
            }
        }

        private void Move(Vector2Int navigation)
        {
            switch (_currentRegion)
            {
                case Region.Inventory:
                    // For a 5 by 4 bag: from (0,2), a step of (-1,0) enters the shop. From (3,3),
                    // a step of (0,1) reaches row 4 and moves to the reroll button.
                    var next = _currentHighlightCellPosition + navigation;
                    var size = GridSize;
                    if (next.x < 0)
                        EnterShop();
                    else if (next.y >= size.y)
                        SetRegion(Region.ButtonRerollSection);
                    else if (next.y < 0 && _inventoryTemporary.UseInventoryTemporaryPosition && _inventoryTemporary.TemporaryPositionData.Count > 0)
                        EnterTemporary();
                    else
                        EnterInventory(new Vector2Int(Mathf.Min(next.x, size.x - 1), Mathf.Max(next.y, 0)));
                    break;
                case Region.BuySection:
                case Region.ShopItem:
                    if (navigation.x > 0)
                    {
                        // The focus comes back at column 0 on the row that was saved when the bag
                        // was left.
                        EnterInventory(new Vector2Int(0, _positionYCurrent));
                    }
                    else if (navigation.y != 0)
                    {
                        // A positive vertical step lowers the index; EnterShop wraps it and skips
                        // empty positions.
                        _shopIndex -= navigation.y;
                        EnterShop();
                    }
                    break;
                case Region.ButtonRerollSection:
                    if (navigation.x > 0) SetRegion(Region.NextLevelSection);
                    else if (navigation.y < 0) EnterInventory(new Vector2Int(_currentHighlightCellPosition.x, GridSize.y - 1));
                    break;
                case Region.NextLevelSection:
                    if (navigation.x < 0) SetRegion(Region.ButtonRerollSection);
                    else if (navigation.y < 0) EnterInventory(new Vector2Int(_currentHighlightCellPosition.x, GridSize.y - 1));
                    break;
            }
        }

        private void Select(InventoryState state)
        {
            switch (_currentRegion)
            {
                case Region.Inventory:
                    if (state == InventoryState.ItemCombining)
                    {
                        // While combining, Select on a cell picks the partner instead of starting
                        // a drag.
                        eventCheckEventCombine?.Invoke();
                    }
                    else
                    {
                        // A drag started here is marked as not started by the mouse.
                        _isMouseStartDrag = false;
                        eventStartDrag?.Invoke();
                    }
                    break;
                case Region.BuySection:
                case Region.ShopItem:
                    // Offers can be bought only in ItemManagement; during combining the Select
                    // press is ignored.
                    if (_currentUIShopItem3D != null && state == InventoryState.ItemManagement)
                    {
                        _currentUIShopItem3D.HandleOnClick(0);
                    }
                    break;
            }
        }

        private void EnterInventory(Vector2Int position)
        {
            SetRegion(Region.Inventory);
            _currentHighlightCellPosition = position;
            _positionYCurrent = position.y;
            var highlighter = Grid != null ? Grid.InventoryHighlighter : null;
            if (highlighter != null)
            {
                highlighter.UpdateHighlightCell(position);
                // Records whether the highlighter is actually showing its cell object after the
                // update.
                _isHaveHighlightCellObject = highlighter.HighlightCellObject != null && highlighter.HighlightCellObject.activeSelf;
            }
        }

        // The offers are taken in the order of the spawn positions; empty ones are skipped.
        private void EnterShop()
        {
            var positions = _shopItem3DProvider.Items3DPositionSpawn;
            UIShopItem3D found = null;
            for (int i = 0; i < positions.Count && found == null; i++)
            {
                // Wraps negative and overlarge indices: with 4 positions, -1 becomes 3 and 5
                // becomes 1. The loop tries each position at most once.
                _shopIndex = (_shopIndex % positions.Count + positions.Count) % positions.Count;
                found = positions[_shopIndex].transform != null ? positions[_shopIndex].transform.GetComponentInChildren<UIShopItem3D>() : null;
                if (found == null) _shopIndex++;
            }

            // With no offer anywhere, the focus stays in its current region.
            if (found == null)
            {
                return;
            }

            SetRegion(Region.BuySection);
            // The previous offer's tooltip is hidden only when a different offer takes the focus.
            if (_currentUIShopItem3D != null && _currentUIShopItem3D != found)
            {
                _currentUIShopItem3D.EmitOnInternalHideTooltip();
            }
            _currentUIShopItem3D = found;
            found.EmitOnInternalShowTooltip();
        }

        private void EnterTemporary()
        {
            SetRegion(Region.TemporaryInventory);
            // The shelf's own movement resumes at the shelf's current position.
            _inventoryTemporaryMovement.MoveToIndex(_inventoryTemporary.CurrentTemporaryPosition, _inventoryTemporary.TemporaryPositionData);
            _inventoryTemporaryMovement.HighlightItemSelected();
        }

        /// <summary>
        /// Leaving a region takes its highlight away: the bag's cell, the hovered offer, the
        /// buttons' frames.
        /// </summary>
        private void SetRegion(Region region)
        {
            var highlighter = Grid != null ? Grid.InventoryHighlighter : null;
            // Every cleanup compares against the old region, so the assignment has to come last.
            if (_currentRegion == Region.Inventory && region != Region.Inventory && highlighter != null)
            {
                highlighter.Unhighlight();
                _isHaveHighlightCellObject = false;
            }

            if ((_currentRegion == Region.BuySection || _currentRegion == Region.ShopItem) && region != _currentRegion && _currentUIShopItem3D != null)
            {
                _currentUIShopItem3D.EmitOnInternalHideTooltip();
                _currentUIShopItem3D = null;
            }

            var wasButtons = _currentRegion == Region.ButtonRerollSection || _currentRegion == Region.NextLevelSection;
            var isButtons = region == Region.ButtonRerollSection || region == Region.NextLevelSection;
            // Both buttons are set on every call, so at most one of them is ever highlighted.
            _inventoryManager.HighlightBtnRoll(region == Region.ButtonRerollSection);
            _inventoryManager.HighlightBtnNextLevel(region == Region.NextLevelSection);
            // The event fires only when the focus enters or leaves the pair of buttons, not when
            // it moves between them.
            if (wasButtons != isButtons)
            {
                eventSetupHighlight?.Invoke(isButtons);
            }

            if (_currentRegion == Region.TemporaryInventory && region != Region.TemporaryInventory)
            {
                // Releases the shelf highlight lock before clearing its highlight.
                _inventoryTemporary.LockHighlight = false;
                _inventoryTemporary.EmitDisableHighlight();
            }

            _currentRegion = region;
        }

        private IEnumerator DelayMove(float timeDelay)
        {
            // While _isMoving is set, Update ignores navigation input.
            _isMoving = true;
            yield return new WaitForSecondsRealtime(timeDelay);
            _isMoving = false;
        }
    }
}
