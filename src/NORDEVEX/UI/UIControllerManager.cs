/*
 * Drives an on-screen controller hint panel. Awake resolves the inventory, drag, cursor and
 * game-state services from the shared container. Each frame, Update picks a button list from the
 * serialized manifest and shows, hides or moves the panel. The list is chosen by controller map
 * type, then inventory state, then drag state or hovered region, then filtered by the lock state
 * of a hovered shop item. The cached map type is read in Start and refreshed when the
 * hardware-type atom variable changes, which also raises OnControllerMapTypeChange;
 * GetSpriteByType resolves button sprites for that cached type.
 */
using System;
using System.Collections.Generic;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// A control button handler, depending on the state of the inventory and the state of the press
    /// </summary>
    public class UIControllerManager : MonoBehaviour, IUIControllerProvider
    {
        [SerializeField]
        private UIController uIController;
        [SerializeField]
        private UIControllerManifest data;

        [SerializeField]
        private UnityAtoms.BaseAtoms.StringVariable hardwareTypeGuid;

        /// <summary>
        /// Used only in the shop state, as the panel's x anchored position; other states reset x to
        /// 0.
        /// </summary>
        [Tooltip("Distance from center of screen to UI Controller")]
        [Range(0, 1000)]
        [SerializeField]
        private float distance;

        private IInventoryManager _inventoryManager;
        private IInventoryMovement _inventoryMovement;
        private ICursorManager _cursorManager;
        private IGameStateProvider _gameStateProvider;

        private RectTransform rect;
        private bool isLock;
        private ControllerMapType _controllerMapType;

        #region public method

        public ControllerMapType ControllerType => _controllerMapType;

        /// <summary>
        /// While true, Update returns at once, so whatever the panel shows stays until the flag is
        /// cleared or Hide is called.
        /// </summary>
        public bool IsLock
        {
            get => isLock;
            set => isLock = value;
        }

        #endregion

        #region unity method

        private void Awake()
        {
            // All four services must already be registered in the shared container when this
            // component wakes.
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            rect = uIController.GetComponent<RectTransform>();
            hardwareTypeGuid.Changed.Register(OnHardwareTypeGuidChange);
        }

        void Start()
        {
            // Until Start runs, ControllerType reports the enum's default value; after that it
            // changes only through OnHardwareTypeGuidChange.
            _controllerMapType = ControllerMapManager.Instance.GetControllerMapType();
        }

        // Update is called once per frame
        void Update()
        {
            if (isLock) return;
            if (_inventoryManager.InventoryState == InventoryState.NONE) return;
            if (listTypeButton == null) return;
            // Nothing to hint at: no active control state, no drag, no hovered region and no
            // hovered 3D shop item. The panel is hidden once and both lists are emptied, so later
            // idle frames skip the Hide call.
            if (_cursorManager.GameControlState == ControlState.NONE && !_inventoryMovement.IsDragging && _inventoryMovement.CurrentRegion == Region.NONE && _inventoryMovement.CurrentUIShopItem3D == null)
            {
                if (oldListTypeButton.Count > 0 || listTypeButton.Count > 0)
                {
                    uIController.Hide();
                    oldListTypeButton = new List<UIControllerTypeButton>();
                    listTypeButton = new List<UIControllerTypeButton>();
                }

                return;
            }
            listTypeButton = GetListUIButton();
            // The comparison is by reference, and GetListUIButton builds a new list on every call,
            // so any non-empty result passes it.
            if (listTypeButton != null && listTypeButton.Count > 0 && oldListTypeButton != listTypeButton)
            {
                oldListTypeButton = listTypeButton;
                uIController.Show(listTypeButton);
            }

            // A pivot x of -0.5 puts the panel's left edge half its width right of its anchored
            // point, then distance shifts it further. For example, width 200 and distance 300 give
            // a left edge 400 units right of the anchor. The pivot check applies this once per
            // state switch and keeps y.
            if (_inventoryManager.InventoryState == InventoryState.SHOP)
            {
                if (rect.pivot != positionRightScreen)
                {
                    rect.pivot = positionRightScreen;
                    rect.anchoredPosition = new Vector2(distance, rect.anchoredPosition.y);
                }
            }
            else
            {
                if (rect != null && rect.pivot != positionMiddleScreen)
                {
                    rect.pivot = positionMiddleScreen;
                    rect.anchoredPosition = new Vector2(0, rect.anchoredPosition.y);
                }
            }
        }

        #endregion

        #region private method

        private List<UIControllerTypeButton> listTypeButton = new List<UIControllerTypeButton>();
        private List<UIControllerTypeButton> oldListTypeButton = new List<UIControllerTypeButton>();

        /// <summary>
        /// Update compares the current pivot with these to apply each layout only once.
        /// </summary>
        private Vector2 positionMiddleScreen = new Vector2(0.5f, 0);
        private Vector2 positionRightScreen = new Vector2(-0.5f, 0);

        /// <summary>
        /// Descends the manifest by map type, inventory state, then Drag or a hovered region. Any
        /// missing or empty level yields an empty list, never null.
        /// </summary>
        private List<UIControllerTypeButton> GetListUIButton()
        {
            List<UIControllerTypeButton> newList = new List<UIControllerTypeButton>();

            // With no active control state the Xbox map is used, whatever the hardware;
            // GetSpriteByType always uses the cached type instead.
            ControllerMapType mapType = _cursorManager.GameControlState == ControlState.NONE ? ControllerMapType.Xbox : ControllerMapManager.Instance.GetControllerMapType();

            // The entries are structs, so for a map type absent from the manifest Find returns the
            // default entry, whose list is null, and the null check returns an empty list.
            List<UIInventoryState> listInventoryState = data.list.Find(x => x.type == mapType).listInventoryState;
            if (listInventoryState == null) return newList;

            if (listInventoryState.Count > 0)
            {
                // An inventory state absent from the manifest yields a null list here, so the
                // result is empty.
                List<UIControllerState> listControllerState = listInventoryState.Find(x => x.type == _inventoryManager.InventoryState).listControllerState;
                if (listControllerState == null) return newList;

                if (listControllerState.Count > 0)
                {
                    if (_inventoryMovement.IsDragging)
                    {
                        //while item is dragging
                        var listDragState = listControllerState.Find(x => x.state == Region.Drag).listTypeButton;
                        if (listDragState == null) return newList;
                        // A drag not started by the mouse shows every drag button except Cancel; a
                        // mouse drag shows only Cancel.
                        if (!_inventoryMovement.IsMouseStartDrag)
                        {
                            listDragState.ForEach(x => { if (x.type != TypeUIControllerButton.Cancel) newList.Add(x); });
                        }
                        else
                        {
                            UIControllerTypeButton cancelDragButton = listDragState.Find(x => x.type == TypeUIControllerButton.Cancel);
                            // If the drag list has no Cancel entry, Find returns the default
                            // entry (type Navigative, sprites null), which is added, and the list
                            // still counts as non-empty.
                            newList.Add(cancelDragButton);
                        }
                    }
                    else
                    {
                        //if item isnt dragging

                        Region currentplace =
                            (_inventoryMovement.CurrentRegion == Region.PlayerItem ||
                            _inventoryMovement.CurrentRegion == Region.ShopItem ||
                            _inventoryMovement.CurrentUIShopItem3D != null)
                                ? Region.Bag : _inventoryMovement.CurrentRegion;

                        // Player or shop item regions, or any hovered 3D shop item, use the Bag
                        // entry; RightSlot overrides this with the NONE entry, even while a 3D
                        // shop item is hovered.
                        if (_inventoryMovement.CurrentRegion == Region.RightSlot)
                            currentplace = Region.NONE;

                        List<UIControllerTypeButton> listElementState = listControllerState.Find(x => x.state == currentplace).listTypeButton;
                        if (listElementState == null) return newList;
                        if (listElementState.Count > 0)
                        {
                            // Without a hovered 3D shop item, LOCK and UNLOCK buttons are always
                            // dropped.
                            if(_inventoryMovement.CurrentUIShopItem3D == null)
                            {
                                foreach (UIControllerTypeButton element in listElementState)
                                {
                                    if (element.type != TypeUIControllerButton.LOCK && element.type != TypeUIControllerButton.UNLOCK)
                                        newList.Add(element);
                                }
                            }
                            else
                            {
                                // UNLOCK shows only for an unlocked item and LOCK only for a
                                // locked one, both only when the config enables locking. Every
                                // other button shows only while a control state is active. For
                                // example, config on, item locked and control state NONE give just
                                // LOCK. This local isLock hides the field.
                                bool enableLockItemRoll = _gameStateProvider.GameConfig.enableLockItemRoll;
                                bool isLock = _inventoryMovement.CurrentUIShopItem3D.IsLock;
                                bool isGameControlState = _cursorManager.GameControlState == ControlState.NONE;
                                foreach (UIControllerTypeButton element in listElementState)
                                {
                                    if (element.type == TypeUIControllerButton.UNLOCK && !isLock && enableLockItemRoll)
                                        newList.Add(element);
                                    else if (element.type == TypeUIControllerButton.LOCK && isLock && enableLockItemRoll)
                                        newList.Add(element);
                                    else if (element.type != TypeUIControllerButton.LOCK && element.type != TypeUIControllerButton.UNLOCK && !isGameControlState)
                                        newList.Add(element);
                                }
                            }
                        }
                        else return newList;
                    }
                }
                else return newList;
            }
            else return newList;



            return newList;
        }

        #endregion

        #region IUIControllerProvider

        public void Hide()
        {
            if (uIController != null)
                uIController.Hide();
        }

        /// <summary>
        /// Returns null when the manifest has no mapping for the cached map type or no entry for
        /// this button; otherwise it returns the first match's sprite.
        /// </summary>
        public Sprite GetSpriteByType(TypeUIControllerButton type)
        {
            ControllerButtonMap controllerButtonMap = data.controlMappings.Find(x => x.mapType == _controllerMapType);
            if (controllerButtonMap == null) return null;

            int i = controllerButtonMap.mappings.FindIndex(x => x.buttonType == type);
            if (i != -1)
                return controllerButtonMap.mappings[i].sprite;

            return null;
        }

        #endregion

        #region event;

        public event Action OnControllerMapTypeChange;

        #endregion

        #region UnityAtoms

        /// <summary>
        /// The type is refreshed before the event fires, so listeners calling GetSpriteByType get
        /// the new hardware's sprites.
        /// </summary>
        public void OnHardwareTypeGuidChange()
        {
            _controllerMapType = ControllerMapManager.Instance.GetControllerMapType();
            OnControllerMapTypeChange?.Invoke();
        }

        #endregion

        #region unity method

        private void OnDestroy()
        {
            // The atom variable is a ScriptableObject that can outlive this component;
            // unregistering stops its Changed event calling into a destroyed object.
            hardwareTypeGuid.Changed.Unregister(OnHardwareTypeGuidChange);
        }

        #endregion
    }
}
