/*
 * Runs the between-floor inventory and shop screen: it prices and rolls shop offers, buys and
 * places items into the character's grid, and drives level-up slot selection and item combining.
 * Initialization runs once, from Start or an earlier caller. It resolves services from the shared
 * container, wires button, gold, level-up, combine and grid-animation events, and leaves the
 * object inactive until Show. A state machine over InventoryState is the shared gate: the
 * level-up, combine and item-animation handlers switch it, and rolling, dragging, context menus,
 * the next-level button and Update's input handling check it first. The OnShow handlers restock
 * the shop for free and reset reroll pricing. The next-level button dissolves any temporary weapon
 * before the scene transition and UI reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.Collector;
using NORDEVEX.UI;
using DG.Tweening;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public class UIInventoryManagementScreen : UIScreenBase, IInventoryTooltipManager, IInventoryManager, IInitialization,
        IInventoryActionManager
    {
        [SerializeField] private ItemRollService itemRollService;

        [SerializeField] private InventoryGrid characterInventoryGrid;

        [SerializeField] private UIShopPresenter shopPresenter;

        [SerializeField] private InventoryItemManifest inventoryItemManifest;

        [SerializeField] private Transform promptContainer;

        [SerializeField] private InventoryLevelUpController uiLevelupController;

        [SerializeField] private InventoryCombiner inventoryCombiner;

        [SerializeField] private UIStatPanel uiStatPanel;

        [SerializeField] private InventoryMovement inventoryMovement;

        private IShopItem3DProvider _shopItem3DProvider;
        private IInventoryTemporary _inventoryTemporary;

        [SerializeField] private Button btnNextLevel;

        [SerializeField] private UberButton btnRoll;

        [SerializeField] private Button btnExpandInventory;

        [SerializeField] private UIItemInfo uiItemInfo;

        [SerializeField] private UIInventoryExpansionButton expansionButtonPrefab;

        [SerializeField] private TextMeshProUGUI txtGold;

        [SerializeField] private TextMeshProUGUI txtRollButton;

        [SerializeField] private TextMeshProUGUI txtDiff;

        [SerializeField] private UICharacterClassPreviewInfo characterClassPreviewInfo;

        [SerializeField] private UITransitionController transitionController;

        [Header("Feedbacks")]
        [SerializeField] private MMFeedbacks feedbackLevelUpActivate;
        [SerializeField] private MMFeedbacks feedbackLevelUpDeactivate;

        /// <summary>
        /// True from the moment the level-up activate feedback starts playing until it completes.
        /// DelayDeactivateLevelUp waits on it so the deactivate feedback never starts over a
        /// running activate feedback.
        /// </summary>
        private bool _activeLevelUp;
        /// <summary>
        /// Set while the deactivate feedback is playing and cleared when the activate feedback
        /// starts or completes. DelayDeactivateLevelUp uses it to avoid playing the deactivate
        /// feedback a second time.
        /// </summary>
        private bool _hadDeactiveLevelUp;
        private float _timerDelayDeactivateLevelUp;

        #region Data
        [Header("Resolution Data")]
        [SerializeField]
        private ResolutionData _resolutionData;
        

        #endregion

        #region Atoms
        [Header("Atoms")] 
        [SerializeField]
        private UnityAtoms.BaseAtoms.VoidEvent EventLanguageChange;
        #endregion
        
        private IGameStateProvider _gameStateProvider;
        private ICharacterStatProvider _characterStatProvider;
        private ICharacterActor _characterActor;
        private IInventoryDragDropHandler _dragDropHandler;
        private IWeaponStatProvider _weaponStatProvider;
        private ILevelUpProvider _levelUpProvider;
        private IViewModeManager _viewModeManager;
        private ICursorSetterManager _cursorSetterManager;
        private ICursorManager _cursorManager;
        private ILevelSpawner _levelSpawner;
        private ISoundPlayer _soundPlayer;
        private IUnlockStatusProvider _unlockStatusProvider;
        private IScreenSettingsManager _screenSettingsManager;
        
        /// <summary>
        /// When true, ResolveTooltip returns no tooltip, so hovering items shows nothing until
        /// LockTooltip or Reset clears it.
        /// </summary>
        private bool _isTooltipLocked;
        private bool _isShowingContextMenu;
        private bool _isShowingTooltip;
        private bool _isStatPanelInitialized;
        private bool _initialized;
        private Transform _characterInventoryGridParent;
        private MMStateMachine<InventoryState> _fsm;
        /// <summary>
        /// Debounces the next-level button. It is set on the first accepted click and cleared only
        /// inside the transition's completion callback, so repeated clicks or Select presses during
        /// the transition are ignored.
        /// </summary>
        private bool _nextLevelClicked;
        public int FreeRoll => _freeRoll;

        public GameObject CharacterInventoryGrid => characterInventoryGrid.gameObject;

        /// <summary>
        /// Falls back to the enum's default value before Initialization has created the state
        /// machine, so callers can read it at any time.
        /// </summary>
        public InventoryState InventoryState => _fsm?.CurrentState ?? default;

        public bool IsShowingContextMenu
        {
            get => _isShowingContextMenu;
            set => _isShowingContextMenu = value;
        }

        public bool IsShowingTooltip
        {
            get => _isShowingTooltip;
            // Acts only when the value actually changes, so repeated sets don't re-highlight or
            // re-clear the stat panel. Showing highlights the stats touched by the currently shown
            // grid item, and hiding clears that highlight.
            set
            {
                if (_isShowingTooltip != value)
                {
                    _isShowingTooltip = value;

                    if (value)
                    {
                        HighlightItemChangedStats();
                    }
                    else
                    {
                        uiStatPanel.ClearHighlightItemAffectedStats();
                    }
                }
            }
        }

        public bool IsLockTooltip => _isTooltipLocked;

        public bool IsRollActive => btnRoll.IsInteractable;

        private GameConfig _gameConfig;

        private Region _lastRegion;

        /// <summary>
        /// Counts weapons bought since the last next-level click. It is checked and zeroed there to
        /// report a floor with no weapon purchases.
        /// </summary>
        private int _weaponsBoughtOnFloor;

        public event Action OnInventoryState;

        private Action onChangeStatHealth;

        /// <summary>
        /// Sell value is the item price times the manifest's sell ratio, raised by the
        /// GetSilverWhenSoldItem upgrade as a percent. For example, price 100, ratio 0.5 and
        /// upgrade 20 give 100 × 0.5 × 1.2 = 60. When the character pays with HP, the result is
        /// converted by GetNumberHpConvertFromPrice and rounded again.
        /// </summary>
        public int GetSellPrice(InstancedItem item)
        {
            var ratioGetSilver = DataManager.Instance.GetCurrentUpgradeValue(PassiveID.GetSilverWhenSoldItem);

            var price = Mathf.RoundToInt(item.Price * inventoryItemManifest.sellPriceRatio *
                                         (1 + ratioGetSilver * 0.01f));

            var res = (float)price;

            if (_characterStatProvider.CanPayHpToBuyItem)
            {
                res = _characterStatProvider.GetNumberHpConvertFromPrice(price);
            }

            return Mathf.RoundToInt(res);
        }

        /// <summary>
        /// Buy price starts from the item price scaled by the character's itemPrice stat as a
        /// percent, with a missing stat counting as 0. Consumables with a nonzero inflationRate
        /// also grow with each earlier purchase and with consumableItemsPrice. For example, price
        /// 50 with itemPrice 10 gives rate 1.1. A consumable with inflationRate 0.2 bought 3 times
        /// before gets 1.1 + 0.6 = 1.7, so 50 × 1.7 × 1 = 85. Otherwise the price is 50 × 1.1 = 55.
        /// With HP payment the gold price is then converted to HP.
        /// </summary>
        public int GetBuyPrice(InstancedItem item)
        {
            var itemPrice = item.Price;

            var currentItemPriceAmp = _characterStatProvider.CharacterStat?.itemPrice ?? 0;
            var currentItemConsumablePriceAmp = _characterStatProvider.CharacterStat?.consumableItemsPrice ?? 0;
            var basicInflationRate = 1 + currentItemPriceAmp * 0.01f;
            var canPayHpToBuyItem =
                _characterStatProvider.CanPayHpToBuyItem &&
                _characterStatProvider.GoldToHpRatio.x != 0 &&
                _characterStatProvider.GoldToHpRatio.y != 0;

            int getPurchasePriceForItemConsumable()
            {
                if (item.ItemData.isConsumable)
                {
                    if (item.ItemData.inflationRate != 0)
                    {
                        var consumableInflationRate = 1 + currentItemConsumablePriceAmp * 0.01f;

                        var purchaseCount = itemRollService.GetPurchaseCount(item.ItemData);

                        // This adds to the captured outer variable, but the local function runs
                        // once per GetBuyPrice call, so the increase doesn't carry over between
                        // calls.
                        basicInflationRate += purchaseCount * item.ItemData.inflationRate;

                        var finalPriceConsumable = Mathf.RoundToInt(itemPrice * basicInflationRate * consumableInflationRate);

                        return Mathf.RoundToInt(_characterStatProvider.CanPayHpToBuyItem
                            ? _characterStatProvider.GetNumberHpConvertFromPrice(finalPriceConsumable)
                            : finalPriceConsumable);
                    }
                }

                var finalPrice = Mathf.RoundToInt(itemPrice * basicInflationRate);

                return Mathf.RoundToInt(_characterStatProvider.CanPayHpToBuyItem
                    ? _characterStatProvider.GetNumberHpConvertFromPrice(finalPrice)
                    : finalPrice);
            }

            return getPurchasePriceForItemConsumable();
        }

        public IEnumerable<InstancedItem> AllInstancedItems()
        {
            return characterInventoryGrid.AllInstancedItems();
        }

        /// <summary>
        /// Counts every grid slot whose IsLocked flag is false, scanning all cells of the character
        /// grid.
        /// </summary>
        public int AllCellUnLockInventory()
        {
            int countCellUnLock = 0;
            Grid<GridSlot> slots = characterInventoryGrid.Grid;
            foreach (var pos in slots.AllCells())
            {
                if (!slots[pos].IsLocked)
                {
                    countCellUnLock ++;
                }
            }

            return countCellUnLock;
        }

        private StatManifest _statManifest;
        /// <summary>
        /// Loaded lazily from Resources on first access and cached. If the load finds nothing, the
        /// field stays null and the next access tries again.
        /// </summary>
        public StatManifest StatManifest
        {
            get
            {
                if (_statManifest == null)
                {
                    _statManifest = Resources.Load<StatManifest>("Manifests/StatManifest");
                }

                return _statManifest;
            }
        }

        public void Initialization()
        {
            // The guard makes the method idempotent: Start calls it, and it may also be called
            // earlier from outside. Running the body twice would add every event subscription a
            // second time.
            if (_initialized)
            {
                return;
            }

            _initialized = true;

            Debug.Log("UIInventoryManagementScreen init.");

            GetComponent<CanvasGroup>().alpha = 1;

            // The state machine must exist before anything below can change state. The
            // OnStateChange forwarder lets outside listeners react to every transition through
            // OnInventoryState.
            _fsm = new MMStateMachine<InventoryState>(gameObject, false);

            _fsm.OnStateChange += () => { OnInventoryState?.Invoke(); };

            _fsm.ChangeState(default(InventoryState));

            _levelUpProvider = uiLevelupController;

            uiLevelupController.Initialization();

            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _dragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
            _weaponStatProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
            _viewModeManager = CoreLifetimeScope.SharedContainer.Resolve<IViewModeManager>();
            _cursorSetterManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorSetterManager>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _gameConfig = _gameStateProvider.GameConfig;
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            _screenSettingsManager = CoreLifetimeScope.SharedContainer.Resolve<IScreenSettingsManager>();

            _characterInventoryGridParent = characterInventoryGrid.transform.parent;

            btnNextLevel.onClick.AddListener(HandleButtonNextLevelClick);
            btnRoll.Button.onClick.AddListener(RollShopItems);
            _characterStatProvider.eventCharacterGoldUpdated += UpdateGold;
            // Called once by hand so the gold label and roll button are correct before the first
            // gold update event arrives.
            UpdateGold(_characterStatProvider.Gold);

            _levelUpProvider.OnBeginLevelUp += HandleBeginLevelUp;
            _levelUpProvider.OnFinishLevelUp += HandleFinishLevelUp;

            inventoryCombiner.Initialization();
            inventoryCombiner.OnBeginCombine += HandleBeginCombine;
            inventoryCombiner.OnFinishCombine += HandleFinishCombine;

            characterInventoryGrid.OnItemAnimationStart += HandleItemAnimationStart;
            characterInventoryGrid.OnItemAnimationEnd += HandleItemAnimationEnd;

            feedbackLevelUpActivate.Initialization();
            feedbackLevelUpDeactivate.Initialization();

            feedbackLevelUpActivate.Events.OnPlay.AddListener(() =>
            {
                _activeLevelUp = true;
                _hadDeactiveLevelUp = false;
            });
            feedbackLevelUpActivate.Events.OnComplete.AddListener(() =>
            {
                _activeLevelUp = false;
                _hadDeactiveLevelUp = false;
            });
            feedbackLevelUpDeactivate.Events.OnPlay.AddListener(() => { _hadDeactiveLevelUp = true; });
            feedbackLevelUpDeactivate.Events.OnComplete.AddListener(() => { _hadDeactiveLevelUp = false; });

            _levelUpProvider.Hide();
            promptContainer.gameObject.SetActive(false);
            // The screen starts inactive after wiring; Show activates it again.
            gameObject.SetActive(false);

            inventoryMovement.eventSetupHighlight += HighlightStateTransition;
            inventoryMovement.eventHideTooltip += HideTooltip;
            inventoryMovement.eventOnController += characterClassPreviewInfo.HideInforPerk;
            
            uiItemInfo.OnContextMenuDisable += HandleContextMenuDisable;
            uiItemInfo.OnContextMenuEnabled += HandleContextMenuEnabled;

            UIDescriptionStatManager statDescriptionManager = uiStatPanel.GetComponent<UIDescriptionStatManager>();
            if (statDescriptionManager)
            {
                statDescriptionManager.OnShowCharacterClassInforPerk += characterClassPreviewInfo.ShowInforPerk;
                statDescriptionManager.OnHideCharacterClassInforPerk += characterClassPreviewInfo.HideInforPerk;
            }

            // The shop is restocked at zero cost before _freeRoll is set, so this opening roll
            // never uses up a free roll. The reroll counter goes back to 0, so paid reroll prices
            // start over on each visit.
            OnShow += () =>
            {
                //Refresh stat based on unlockable data
                _characterActor.RebuildStat();
                _reRollCounter = 0;
                RollShopItemsWithCost(0);
                _freeRoll = 0;
                _freeRoll = _characterStatProvider.CharacterStat.freeRoll;
                UpdateRollCost(_characterStatProvider.Gold);
                UpdateDiffText();
            };

            OnShow += () =>
            {
                _levelSpawner.ClearLevel();
                _viewModeManager.SwitchToViewMode(ViewMode.Inventory);

                characterClassPreviewInfo.UpdateInfo();

                EventLanguageChange.Register(OnLanguageChange);
            };

            // Hiding returns the cursor and camera to gameplay and puts the state machine back to
            // its default state. It also stops listening for language changes, so the roll label
            // isn't rebuilt while the screen is closed.
            OnHide += () =>
            {
                _cursorSetterManager.SetCursorDefault();
                _viewModeManager.SwitchToViewMode(ViewMode.InGame);
                _fsm.ChangeState(default(InventoryState));
                transitionController.CleanUp();
                EventLanguageChange.Unregister(OnLanguageChange);
            };

            // The stat panel is rebuilt on character load only after Show has created it once.
            // Before that, the first Show builds it from scratch.
            _characterStatProvider.eventCharacterLoaded += () =>
            {
                if (_isStatPanelInitialized)
                {
                    CreateStatPanel(false, _characterStatProvider.CharacterStat, _characterStatProvider.CharacterData);
                }

                shopPresenter.ResetNumberItem();
            };

            // Applied once at startup, then again on every resolution change. The grid scale and
            // 3D shop item positions both come from the resolution entry for the current mode.
            OnResolutionChange();
            _screenSettingsManager.OnResolutionChange += OnResolutionChange;
        }

        private void OnResolutionChange()
        {
            characterInventoryGrid.ScaleInventoryGrid(_resolutionData.GetResolutionData(_screenSettingsManager.ResolutionMode).inventoryRatioScale);
            _shopItem3DProvider.SetupPosition(_resolutionData.GetResolutionData(_screenSettingsManager.ResolutionMode), false);
            _inventoryTemporary.HandleOnExpansion();
            _shopItem3DProvider.ArrangePosition(false);
        }

        private void OnDestroy()
        {
            // Removes this component's handler from the settings manager, so a resolution change
            // after destruction doesn't call into a destroyed screen.
            _screenSettingsManager.OnResolutionChange -= OnResolutionChange;
        }

        /// <summary>
        /// Ignored during item animation and while a transition is already pending. An active
        /// combine is cancelled before leaving. A floor with zero weapon purchases reports
        /// NoWeaponBoughtThisFloor before the counter is zeroed for the next floor.
        /// </summary>
        private void HandleButtonNextLevelClick()
        {
            if (_fsm.CurrentState == InventoryState.ItemAnimating)
            {
                return;
            }

            if (_nextLevelClicked)
            {
                return;
            }

            _nextLevelClicked = true;

            if (_fsm.CurrentState == InventoryState.ItemCombining)
            {
                inventoryCombiner.CancelCombine();
            }

            if (_weaponsBoughtOnFloor == 0)
            {
                _unlockStatusProvider.ProcessEvent(new CollectorEvent()
                    {eventType = CollectorEventType.NoWeaponBoughtThisFloor, value = 1});
            }

            _weaponsBoughtOnFloor = 0;

            StartCoroutine(DissolveWeaponTemporary(TransitionScene));
        }

        /// <summary>
        /// Waits for the temporary weapon's dissolve time only when one exists. Otherwise the
        /// callback runs straight away, within the StartCoroutine call.
        /// </summary>
        private IEnumerator DissolveWeaponTemporary(Action callbackAction)
        {
            if (_inventoryTemporary.HaveTemporaryWeapon)
            {
                _inventoryTemporary.SetWeaponDissolve();
                yield return new WaitForSeconds(_inventoryTemporary.TimeWaitBeforeTransitionScene);
            }

            callbackAction?.Invoke();
        }

        /// <summary>
        /// Reset, the move to the next level and clearing of the debounce flag run in the
        /// transition's completion callback. Clearing temporary positions and the click sound run
        /// right after the transition starts.
        /// </summary>
        private void TransitionScene()
        {
            transitionController.TransitionIn(() =>
            {
                Debug.Log("Trans done, proceed");
                Reset();
                _gameStateProvider.ProceedToNextLevel();
                _nextLevelClicked = false;
            });
            _inventoryTemporary.ClearAllPosition();
            _soundPlayer.PlayUISound(GameSoundID.NextStageBtnClick);
        }

        /// <summary>
        /// Returns the screen to a neutral state: unlocks the tooltip, closes the context menu,
        /// force-hides item info, drops any drag in progress and leaves the stat description panel.
        /// HandleContextMenuDisable restores the saved region, but the last line then replaces it
        /// with BuySection.
        /// </summary>
        private void Reset()
        {
            _isTooltipLocked = false;
            characterInventoryGrid.InventoryHighlighter.ActiveContextMenu(false);
            uiItemInfo.Hide(true);
            if (_dragDropHandler.IsDragging)
            {
                _dragDropHandler.StopDrag(true);
            }            
            uiStatPanel.GetComponent<UIDescriptionStatManager>().OutStatPanel();
            HandleContextMenuDisable();
            inventoryMovement.CurrentRegion = Region.BuySection;
        }

        private void HideTooltip()
        {
            uiItemInfo.Hide(false);
        }

        private void Start()
        {
            Initialization();
        }

        /// <summary>
        /// Any remaining free roll makes the roll cost 0. Otherwise the rarity table prices it by
        /// current level, clamped at 0, and by the number of paid rerolls on this visit.
        /// </summary>
        public int RollCost()
        {
            if (_freeRoll > 0)
            {
                return 0;
            }

            var shopLevel = Mathf.Max(0, _levelSpawner.CurrentLevel);
            return inventoryItemManifest.itemRarityTable.GetRollCostForLevel(shopLevel, _reRollCounter);
        }

        private void UpdateRollCost(int goldAmount)
        {
            var rollCost = RollCost();
            var colorNumber = "#eec903";

            var str = TranslationUtil.GetTermTranslationSafe("UI_Inventory_Button_Reroll");

            // The label always shows the computed cost, so it reads 0g while free rolls remain.
            btnRoll.Text.text = $"<color=\"white\">{str} -<color={colorNumber}>{rollCost.ToString()}g";
            // Free rolls keep the button usable whatever the gold. Otherwise it is usable only
            // when gold covers the cost.
            if (_freeRoll != 0)
            {
                btnRoll.IsInteractable = true;
                return;
            }

            btnRoll.IsInteractable = goldAmount >= rollCost;
        }

        private void OnLanguageChange()
        {
            UpdateRollCost(_characterStatProvider.Gold);
        }

        /// <summary>
        /// Subscribed to gold updates, so the roll button's usability follows the player's gold.
        /// </summary>
        private void UpdateGold(int amount)
        {
            txtGold.text = $"{amount.ToString()}";
            UpdateRollCost(_characterStatProvider.Gold);
        }

        public override void Show()
        {
            // The control scheme is picked from whichever controller was last active, before the
            // base Show runs its handlers.
            _cursorManager.GameControlState = UIGetInputRewired.Instance.LastActiveControllerType() == ControllerType.Joystick ? ControlState.GamepadATKControl : ControlState.MouseControl;
            base.Show();

            // The stat panel is built once, on the first Show, using the weapon stat provider's
            // stats; later Shows only refresh its values.
            if (!_isStatPanelInitialized)
            {
                CreateStatPanel(true, _weaponStatProvider.CharacterStat, _characterStatProvider.CharacterData);
                _isStatPanelInitialized = true;
            }
            else
            {
                uiStatPanel.UpdateStatValue(_weaponStatProvider.CharacterStat);
            }

            uiItemInfo.Hide(false);
            gameObject.SetActive(true);
            var invPoint = _characterStatProvider.InventoryPointCount;
            bool isNoBlockingShape = _levelUpProvider.CanBeginLevelUp(characterInventoryGrid);
            // Level-up slot selection starts only when there are unspent inventory points and the
            // level-up provider accepts the current grid. Otherwise the screen opens straight into
            // item management.
            if (invPoint > 0 & isNoBlockingShape)
            {
                _fsm.ChangeState(InventoryState.SelectingLevelUpSlots);
                StartCoroutine(LevelUpRoutine(invPoint));
            }
            else
            {
                _fsm.ChangeState(InventoryState.ItemManagement);
            }
        }

        public override void Hide()
        {
            // Stops tracked coroutines, such as pending deactivate feedbacks, so none runs after
            // the screen closes.
            if (_coroutines.Count > 0)
            {
                foreach (var value in _coroutines)
                {
                    if (value != null)
                    {
                        StopCoroutine(value);
                    }
                }

                _coroutines.Clear();
            }

            base.Hide();
        }

        /// <summary>
        /// Waits one frame so Show finishes its state change and activation before the level-up
        /// begins.
        /// </summary>
        private IEnumerator LevelUpRoutine(int invPoints)
        {
            yield return null;

            // Clear inventory points in case user dies while leveling up
            _characterActor.ClearInventoryPoints();
            _levelUpProvider.BeginLevelUp(invPoints, characterInventoryGrid);
        }

        /// <summary>
        /// Rolls are refused while combining or animating. When gold is short, only an error sound
        /// plays.
        /// </summary>
        public void RollShopItems()
        {
            if (_fsm.CurrentState == InventoryState.ItemCombining ||
                _fsm.CurrentState == InventoryState.ItemAnimating)
            {
                return;
            }

            var rollCost = RollCost();

            if (_characterStatProvider.Gold < rollCost)
            {
                _soundPlayer.PlayUISound(GameSoundID.GenericError);
                return;
            }

            RollShopItemsWithCost(rollCost);
            // A cost of 0 spends a free roll, and Math.Max keeps the count from going below 0. A
            // paid roll raises the reroll counter so the next price is looked up one step further.
            // For example, with 2 free rolls, two rolls cost nothing and the third costs the table
            // price at counter 0.
            if (rollCost == 0)
            {
                _freeRoll = Math.Max(_freeRoll - 1, 0);
            }
            else
            {
                _reRollCounter++;
            }

            UpdateRollCost(_characterStatProvider.Gold);

            _soundPlayer.PlayUISound(GameSoundID.GenericRoll);
        }

        public ItemRarity RollItemTier(InventoryItemData itemData, int shopLevel, ItemRarityTable.LuckChance luckChance,
            URandom rand)
        {
            // Items marked with a fixed tier skip the rarity roll and always get their configured
            // tier.
            if (itemData.tierSetting.fixedTierItem)
            {
                return itemData.tierSetting.fixedTier;
            }

            ItemRarity tier = inventoryItemManifest.itemRarityTable.RollTier(shopLevel, luckChance, rand, false);

            return tier;
        }

        private int _reRollCounter;
        private int _freeRoll;

        public void RollShopItemsWithCost(int rollCost)
        {
            // Gold is removed first; Show's opening roll passes 0 here.
            _characterActor.RemoveGold(rollCost, false);

            int luckAmount = Mathf.RoundToInt(_characterStatProvider.Luck);
            var luckChance = inventoryItemManifest.itemRarityTable.GetLuckChance(luckAmount);
            var shopLevel = Mathf.Max(0, _levelSpawner.CurrentLevel);
            var random = URandom.CreateSeeded();

            // The number of weapons already in the grid picks the range for how many of the offers
            // come from RollAccessories.
            int totalInventoryWeapon = characterInventoryGrid.AllInstancedItems().Count(x => x.ItemData is InventoryWeaponData);
            var itemCountRange = inventoryItemManifest.itemRarityTable.GetItemCountRange(totalInventoryWeapon);
            
            // Set default minimum 5 item will be generated
            const int baseTexItemCount = 5;
            //Get lock item 
            var listItemLock = shopPresenter.GetListItemLock();
            
            // Unity's integer Random.Range excludes its upper bound, hence the +1. For example, a
            // range of 1–2 gives 1 or 2 such items, leaving 4 or 3 basic items out of the base 5.
            var itemTexCount = Random.Range(itemCountRange.itemMin, itemCountRange.itemMax + 1);
            
            var baseItemCount = baseTexItemCount - itemTexCount;
            var inventoryItem = characterInventoryGrid.AllPlacedItems().Select(x => x.InstancedItem).ToList();

            // Get Basic Item
            var itemList = itemRollService.Roll(inventoryItem, baseItemCount, shopLevel, luckChance, listItemLock);
            // Get Tex Item
            var texListItem = itemRollService.RollAccessories(inventoryItem, itemTexCount, shopLevel, luckChance, listItemLock);
            
            // combine two list
            itemList.AddRange(texListItem);
            // The combined list is sampled down to its size minus the number of locked shop items.
            // The presenter receives that random subset.
            var numberItemToRandom = itemList.Count - listItemLock.Count;
            var listItemRandoms = RGUtility.RandomPick(URandom.CreateSeeded(), itemList, numberItemToRandom);

            shopPresenter.PresentItems(listItemRandoms);
        }

        /// <summary>
        /// Refreshes the full stat panel on gold changes only while the screen is active. It also
        /// needs the character to have an internal perk whose resolver is an
        /// AccumulatedGoldConverter.
        /// </summary>
        private void UpdateGoldBasedStat(int gold)
        {
            bool HasGoldPerk(CharacterData data)
            {
                return data.perks.Any(x => x.perkType == CharacterPerk.PerkType.Internal &&
                                           x.resolver is AccumulatedGoldConverter);
            }

            if (!gameObject.activeSelf) return;

            if (HasGoldPerk(_characterStatProvider.CharacterData))
            {
                uiStatPanel.UpdateStatValue(_characterStatProvider.CharacterStat);
            }
        }
        /// <summary>
        /// With initialSetup, the panel is initialized and subscribed to stat, gold and show
        /// events; this must happen only once or the handlers stack up. Each call clears the rows
        /// and rebuilds them from StatManifest, group by group, with a 20-unit space after each
        /// group. It ends by filling in the values from the given stats.
        /// </summary>
        private void CreateStatPanel(bool initialSetup, CharacterStat characterStat, CharacterData characterData)
        {
            if (initialSetup)
            {
                uiStatPanel.Initialization();
                _characterStatProvider.eventCharacterStatUpdated += uiStatPanel.UpdateStatValue;
                _characterStatProvider.eventCharacterGoldUpdated += UpdateGoldBasedStat;
                OnShow += uiStatPanel.UpdateCurrentHealth;
            }

            uiStatPanel.ClearContents();
            
            var statDict = CharacterStat.GetListStat(characterData.stat);

            foreach (var listStat in StatManifest.list)
            {
                foreach (var statValue in listStat.listStat)
                {
                    switch (statValue.key)
                    {
                        // Health rows read the live, floored values from CharacterManager, not the
                        // stat dictionary.
                        case "currentHealth":
                            uiStatPanel.CreateStatValue(statValue, Mathf.Floor(CharacterManager.Instance.Health).ToString());
                            uiStatPanel.UpdateCurrentHealth();
                            break;
                        case "maxHealth":
                            uiStatPanel.CreateStatValue(statValue, Mathf.Floor(CharacterManager.Instance.MaxHealth).ToString());
                            uiStatPanel.UpdateMaxHealth();
                            break;
                        default:
                            // Every other manifest key must exist in the dictionary built from
                            // characterData.stat. Otherwise the dictionary indexer throws.
                            uiStatPanel.CreateStatValue(statValue, statDict[statValue.key]);
                            break;
                    }
                }

                uiStatPanel.CreateSpace(20);
            }
            

            uiStatPanel.UpdateStatValue(characterStat);
        }

        
        private void TestExpansion(int count = 5)
        {
            if (_isShowingContextMenu)
            {
                uiItemInfo.DisableContextMenu();
                uiItemInfo.Hide(false);
            }

            _levelUpProvider.BeginLevelUp(count, characterInventoryGrid);
        }

        /// <summary>
        /// For the 2D grid, the grid's parent moves into the prompt container. As first sibling, it
        /// is drawn before the container's other children. Grid input, highlight and cursor are
        /// locked while slots are chosen.
        /// </summary>
        private void HandleBeginLevelUp()
        {
            _fsm.ChangeState(InventoryState.SelectingLevelUpSlots);
            if (characterInventoryGrid is InventoryGrid2D)
            {
                promptContainer.gameObject.SetActive(true);
                _characterInventoryGridParent.transform.SetParent(promptContainer);
                _characterInventoryGridParent.transform.SetAsFirstSibling();
                characterInventoryGrid.SetPromptStatus(true);
            }

            characterInventoryGrid.SetInteractability(false);
            characterInventoryGrid.InventoryHighlighter.LockHighlight(null);
            _cursorSetterManager.SetCursorDefault();
            _cursorSetterManager.LockCursor();
            feedbackLevelUpActivate.PlayFeedbacks();
        }

        /// <summary>
        /// Undoes HandleBeginLevelUp: the grid goes back under this screen and input is unlocked.
        /// If the activate feedback is still playing, the deactivate feedback is put off until it
        /// completes. The coroutine is tracked so Hide can stop it. Stats are rebuilt to include
        /// the new slots.
        /// </summary>
        private void HandleFinishLevelUp()
        {
            if (characterInventoryGrid is InventoryGrid2D)
            {
                _characterInventoryGridParent.transform.SetParent(transform);
                _characterInventoryGridParent.transform.SetAsFirstSibling();
                characterInventoryGrid.SetPromptStatus(false);
                promptContainer.gameObject.SetActive(false);
            }

            characterInventoryGrid.SetInteractability(true);
            characterInventoryGrid.InventoryHighlighter.UnlockHighlight();
            _cursorSetterManager.UnlockCursor();

            if (_activeLevelUp)
            {
                Coroutine funcExecute = StartCoroutine(DelayDeactivateLevelUp());
                _coroutines.Add(funcExecute);
            }
            else
            {
                feedbackLevelUpDeactivate.PlayFeedbacks();
            }

            _fsm.ChangeState(InventoryState.ItemManagement);
            _characterActor.RebuildStat();
        }

        /// <summary>
        /// Polls once per frame until the activate feedback completes. The deactivate feedback then
        /// plays only if it hasn't started meanwhile.
        /// </summary>
        private IEnumerator DelayDeactivateLevelUp()
        {
            while (_activeLevelUp)
            {
                yield return null;
            }

            if (!_hadDeactiveLevelUp && feedbackLevelUpDeactivate != null)
            {
                feedbackLevelUpDeactivate.PlayFeedbacks();
            }
        }

        /// <summary>
        /// Restores the navigation region saved when the menu opened and gives input back to the
        /// grid.
        /// </summary>
        private void HandleContextMenuDisable()
        {
            characterInventoryGrid.SetInteractability(true);
            inventoryMovement.CurrentRegion = _lastRegion;
            promptContainer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Saves the current navigation region and switches it to NotUseInput while the context
        /// menu is open, so controller navigation doesn't move behind the menu.
        /// </summary>
        private void HandleContextMenuEnabled()
        {
            characterInventoryGrid.SetInteractability(false);
            _lastRegion = inventoryMovement.CurrentRegion;
            inventoryMovement.CurrentRegion = Region.NotUseInput;
            promptContainer.gameObject.SetActive(true);
        }

        /// <summary>
        /// Locks the cursor and switches the highlighter to its custom combine colour for the whole
        /// combine. Stats are rebuilt and the same activate feedback as level-up plays.
        /// </summary>
        private void HandleBeginCombine()
        {
            _fsm.ChangeState(InventoryState.ItemCombining);
            _cursorSetterManager.SetCursorDefault();
            _cursorSetterManager.LockCursor();
            characterInventoryGrid.InventoryHighlighter.UseCustomHighlightColor = true;
            _characterActor.RebuildStat();
            feedbackLevelUpActivate.PlayFeedbacks();
        }

        /// <summary>
        /// Clears the custom highlight, refreshes it, and emits a grid update so listeners see the
        /// combined result. The deactivate feedback follows the same deferral rule as
        /// HandleFinishLevelUp.
        /// </summary>
        private void HandleFinishCombine()
        {
            _cursorSetterManager.UnlockCursor();
            characterInventoryGrid.InventoryHighlighter.UseCustomHighlightColor = false;
            characterInventoryGrid.InventoryHighlighter.RefreshHighlight();
            _fsm.ChangeState(InventoryState.ItemManagement);
            characterInventoryGrid.EmitGridUpdated();

            if (_activeLevelUp)
            {
                Coroutine funcExecute = StartCoroutine(DelayDeactivateLevelUp());
                _coroutines.Add(funcExecute);
            }
            else
            {
                feedbackLevelUpDeactivate.PlayFeedbacks();
            }
        }

        public void BeginCombineAction(GridPlacedItem placedItem)
        {
            // When combining is disabled in the game config, only upgradeable items can start this
            // action. A combine starts only from item management, and the second argument tells
            // the combiner whether the item is upgradeable.
            if (!_gameConfig.enableItemCombining && !placedItem.ItemData.isUpgradeable) return;

            if (_fsm.CurrentState == InventoryState.ItemManagement)
            {
                if (!placedItem.ItemData.isUpgradeable)
                {
                    inventoryCombiner.BeginCombine(placedItem, false);
                }
                else
                {
                    inventoryCombiner.BeginCombine(placedItem, true);
                }
            }
        }

        /// <summary>
        /// During a combine, clicking any item other than the one being combined picks it as the
        /// other item.
        /// </summary>
        public void HandlePlacedItemClick(GridPlacedItem placedItem)
        {
            if (_fsm.CurrentState == InventoryState.ItemCombining
                && inventoryCombiner.IsCombining()
                && inventoryCombiner.CombiningItem != placedItem)
            {
                inventoryCombiner.ChoseAnotherItem(placedItem);
            }
        }

        /// <summary>
        /// The ItemAnimating state blocks rolls, next level, dragging and the context menu until
        /// HandleItemAnimationEnd runs.
        /// </summary>
        private void HandleItemAnimationStart()
        {
            _fsm.ChangeState(InventoryState.ItemAnimating);
            _cursorSetterManager.SetCursorDefault();
            _cursorSetterManager.LockCursor();
        }

        /// <summary>
        /// A consumable the player puts in the bag is used at once: its routines run, then it
        /// dissolves by its strategy (which animates and removes it) or is removed, between the
        /// grid's animation start and end.
        /// </summary>
        private void ConsumeItem(PlacedItem placedItem)
        {
            if (!placedItem || !placedItem.ItemData.isConsumable)
            {
                return;
            }

            foreach (var routine in placedItem.ItemData.routines)
            {
                // Routine entries with no routine assigned are skipped; the others run with their
                // configured value.
                if (routine.routine != null)
                {
                    routine.routine.Do(routine.value);
                }
            }

            if (placedItem.ItemData.customConsumeDissolve)
            {
                CoreLifetimeScope.SharedContainer.Resolve<IInventoryDissolver>().Dissolve(characterInventoryGrid, placedItem);
                return;
            }

            characterInventoryGrid.StartAnimation();
            characterInventoryGrid.RemoveItem(placedItem);
            characterInventoryGrid.EndAnimation(placedItem);
        }

        /// <summary>
        /// After an animation the screen normally goes back to item management. A consumable can
        /// instead name the state to enter, through changeStateOnEndAnimation.
        /// </summary>
        private void HandleItemAnimationEnd(PlacedItem placedItem)
        {
            _cursorSetterManager.UnlockCursor();
            var state = InventoryState.ItemManagement;
            if (placedItem.ItemData.isConsumable && placedItem.ItemData.changeStateOnEndAnimation)
            {
                state = placedItem.ItemData.inventoryStateOnEndAnimation;
            }

            _fsm.ChangeState(state);
        }

        public ITooltip ResolveTooltip(InventoryItemData itemData)
        {
            if (_isTooltipLocked)
            {
                return null;
            }

            return uiItemInfo;
        }

        /// <summary>
        /// Only the lock flag is stored; the placed item argument isn't used.
        /// </summary>
        public void LockTooltip(GridPlacedItem placedItem, bool isLock)
        {
            _isTooltipLocked = isLock;
        }

        /// <summary>
        /// The context menu opens only in item management and never while an item is being dragged.
        /// </summary>
        public bool CanActivateContextMenu(GridPlacedItem placedItem)
        {
            return !_dragDropHandler.IsDragging && _fsm.CurrentState == InventoryState.ItemManagement;
        }

        public bool CanStartDrag => _fsm.CurrentState == InventoryState.ItemManagement && !_isShowingContextMenu;

        private void Update()
        {
            // While combining, Back or the right mouse button cancels the combine. Under non-mouse
            // control the grid cell highlight is then restored so the controller keeps a visible
            // cursor.
            if (_fsm.CurrentState == InventoryState.ItemCombining)
            {
                if (UIGetInputRewired.Instance.GetButtonDown("Back") || Input.GetMouseButtonDown(1))
                {
                    inventoryCombiner.CancelCombine();
                    if (_cursorManager.GameControlState != ControlState.MouseControl)
                    {
                        characterInventoryGrid.InventoryHighlighter.OnHighlightCell();
                    }
                }

                //// next level navigation with controler
                if (inventoryMovement.CurrentRegion == Region.NextLevelSection)
                {
                    // Select on the next-level region first cancels the combine, then resets the
                    // highlight and region before proceeding.
                    if (UIGetInputRewired.Instance.GetButtonDown("Select"))
                    {
                        inventoryCombiner.CancelCombine();
                        HighlightBtnNextLevel(false);
                        inventoryMovement.CurrentRegion = Region.BuySection;
                        HandleButtonNextLevelClick();
                    }
                }
            }

            if (_fsm.CurrentState == InventoryState.ItemManagement)
            {
                if (inventoryMovement.CurrentRegion == Region.ButtonRerollSection &&
                    UIGetInputRewired.Instance.GetButtonDown("Select"))
                {
                    RollShopItems();
                }

                //// next level navigation with controler
                if (inventoryMovement.CurrentRegion == Region.NextLevelSection)
                {
                    if (UIGetInputRewired.Instance.GetButtonDown("Select"))
                    {
                        HighlightBtnNextLevel(false);
                        inventoryMovement.CurrentRegion = Region.BuySection;
                        HandleButtonNextLevelClick();
                    }
                }

                // In non-release builds, R rerolls the shop when no drag is active.
                if (!_gameConfig.isReleaseBuild && Input.GetKeyDown(KeyCode.R) && !_dragDropHandler.IsDragging)
                {
                    RollShopItems();
                    uiItemInfo.Hide(false);
                }
            }

            // Back resets the screen only while the prompt container is shown and the item info
            // agrees the tooltip can hide.
            if (UIGetInputRewired.Instance.GetButtonDown("Back") && promptContainer.gameObject.activeSelf &&
                uiItemInfo.CheckTooltipHide())
            {
                Reset();
            }
        }

        /// <summary>
        /// Visits grid cells in random order and tries the four rotations in a fixed order. It
        /// returns the first cell and rotation where the item fits, or null when the whole grid has
        /// no fit.
        /// </summary>
        public InsertPosition FindInsertPosition(InventoryItemData itemData)
        {
            var testOrder = new List<Dir> {Dir.North, Dir.West, Dir.East, Dir.South};
            var rand = new URandom();

            var grid = characterInventoryGrid;
            foreach (var position in RGUtility.RandomIterate(0, 0, grid.Grid.Width, grid.Grid.Height, rand))
            {
                foreach (var dir in testOrder)
                {
                    if (grid.IsItemPlaceable(itemData, position, dir))
                    {
                        return new InsertPosition
                        {
                            dir = dir,
                            position = position,
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Combines the power-ups the grid reports for this item with the item's own, then merges
        /// them through RGUtility. The lists created first are replaced by the out arguments.
        /// Without a grid, the result is an empty list.
        /// </summary>
        public List<Powerup> GetAllPowerUpOfItem(InstancedItem instancedItem)
        {
            if (characterInventoryGrid != null)
            {
                var itemPowerUps = new List<ItemPowerUp>();
                var itemPowerUpDynamics = new List<DynamicPowerUpResolverBase>();
                List<Powerup> powerups = new List<Powerup>();
                characterInventoryGrid.GetItemPowerUps(instancedItem, out itemPowerUps,out itemPowerUpDynamics, out powerups);

                powerups.AddRange(instancedItem.ItemData.powerups);
                return RGUtility.MergePowerUps(powerups);
            }

            return new List<Powerup>();
        }

        public void EmitCombine()
        {
            inventoryCombiner.Combine();
        }

        /// <summary>
        /// Counts candidates starting at 1 for the item itself. Another weapon of the same data and
        /// base rarity, below the combiner's maximum rarity and not a shield, sets the count to 2.
        /// Every other accessory adds 1. The result is true only for a count of exactly 2 and a
        /// numberCount of 2. For example, one other accessory gives 2 and true, but two others give
        /// 3 and false.
        /// </summary>
        public bool IsCanCombine(float numberCount, InstancedItem instancedItem)
        {
            if (instancedItem == null) return false;
            int countItemCheck = 1;
            
            foreach (var item in characterInventoryGrid.AllInstancedItems())
            {
                if (instancedItem == item)
                {
                    continue;
                }
                
                if (instancedItem.ItemData is InventoryWeaponData instancedItemWeaponData && item.ItemData is InventoryWeaponData itemWeaponData)
                {
                    if (instancedItemWeaponData == itemWeaponData && instancedItem.BaseRarity == item.BaseRarity &&
                        instancedItem.BaseRarity < inventoryCombiner.MaximumCombinableRarity() &&
                        instancedItemWeaponData.isShieldItem == false)
                    {
                        countItemCheck = 2;
                    }
                    else
                    {
                        continue;
                    }
                }
                
                if (instancedItem.ItemData is InventoryAccessoryData instancedItemAccessoryData && item.ItemData is InventoryAccessoryData itemAccessoryData)
                {
                    countItemCheck ++;
                }
            }

            if (countItemCheck == 2 && numberCount == 2)
                return true;

            return false;
        }

        /// <summary>
        /// Places at the given origin and rotation; a consumable is used at once. Weapon counts are
        /// then reported.
        /// </summary>
        public void PlaceItem(InstancedItem item, Vector2Int placeObjectOrigin, Dir dir, bool emit)
        {
           
            ConsumeItem(characterInventoryGrid.PlaceItemWithResult(item, placeObjectOrigin, dir, emit, true));

            ProcessEquipWeapon(true);
        }

        /// <summary>
        /// Looks up the item in the manifest and inserts a new instance with the given rarity at a
        /// random fitting spot. Both failure cases only log.
        /// </summary>
        private void ForceInsertItem(ItemID itemID, ItemRarity rarity)
        {
            var item = inventoryItemManifest.GetItem(itemID);
            if (item == null)
            {
                Debug.Log($"No item with ID {itemID}");
                return;
            }

            if (!InsertItem(new InstancedItem(item, rarity)))
            {
                Debug.Log($"No space to insert!");
            }
        }

        /// <summary>
        /// The acquisition floor is stamped before placement, using the level clamped at 0. Returns
        /// false without changes when no position fits.
        /// </summary>
        private bool InsertItem(InstancedItem item)
        {
            var coord = FindInsertPosition(item.ItemData);
            if (coord != null)
            {
                var shopLevel = Mathf.Max(0, _levelSpawner.CurrentLevel);
                item.AcquiredAtFloor = shopLevel;
                ConsumeItem(characterInventoryGrid.PlaceItemWithResult(item, coord.position, coord.dir, true, true));
                ProcessEquipWeapon(true);
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Affordability is checked in HP or gold first. Gold is removed and the purchase recorded
        /// only after the item is placed. A full grid therefore costs nothing and returns false.
        /// RegisterPurchase goes to the same service that GetBuyPrice asks for a consumable's
        /// purchase count.
        /// </summary>
        public bool PurchaseItem(InstancedItem item)
        {
            // pharmercy buy Item
            int buyPrice = GetBuyPrice(item);
            if (_characterStatProvider.CanPayHpToBuyItem)
            {
                if (!_characterStatProvider.CheckConditionPayHpToBuyItem(buyPrice))
                {
                    return false;
                }
            }
            // normal way buy Item
            else if (buyPrice > _characterStatProvider.Gold)
            {
                return false;
            }
            
            if (InsertItem(item))
            {
                _unlockStatusProvider.ProcessEvent(new CollectorEvent()
                    {eventType = CollectorEventType.ItemPurchased, value = 1});

                if (item.ItemData is InventoryWeaponData)
                {
                    _weaponsBoughtOnFloor++;
                }

                _characterActor.RemoveGold(buyPrice, true);

                itemRollService.RegisterPurchase(item);

                return true;
            }

            return false;
        }

        public void ProcessEquipWeapon(bool validOnMainInventory)
        {
            if (!validOnMainInventory)
            {
                return;
            }

            // Reports the size of the largest group of identical weapons and the number of
            // distinct weapon kinds.
            CheckWeaponCount(out var sameWeapons, out var differentWeapons);

            _unlockStatusProvider.ProcessEvent(new CollectorEvent()
            {
                eventType = CollectorEventType.EquippedSameKindOfWeapon, value = sameWeapons
            });
            _unlockStatusProvider.ProcessEvent(new CollectorEvent()
            {
                eventType = CollectorEventType.EquippedDifferentKindOfWeapon, value = differentWeapons
            });
        }

        /// <summary>
        /// Both counts default to 1 when no weapon is in the grid. Weapons are grouped by ItemID.
        /// For example, weapons A, A, B give groups of 2 and 1, so sameWeapons is 2 and
        /// differentWeapons is 2. The ordering doesn't change the maximum.
        /// </summary>
        private void CheckWeaponCount(out int sameWeapons, out int differentWeapons)
        {
            sameWeapons = 1;
            differentWeapons = 1;
            var allItems = AllInstancedItems().ToList();
            var items = allItems.FindAll(x => x.ItemData is InventoryWeaponData);
            if (items.Count <= 0 || items == null)
            {
                return;
            }

            var sameWeaponGroups = items.GroupBy(x => x.ItemData.ItemID)
                                        .Where(g => g.Count() >= 1);
            var numberSameWeapons = items.GroupBy(x => x.ItemData.ItemID)
                                         .OrderBy(g => g.Count())
                                         .Select(g => g.Count()).DefaultIfEmpty().Max();
            sameWeapons = numberSameWeapons;
            differentWeapons = sameWeaponGroups.Count();
        }

        /// <summary>
        /// With canRemoveGold false, this only checks affordability. Otherwise it does the purchase
        /// bookkeeping (event, weapon count, acquisition floor, payment, roll service registration)
        /// without placing the item in the grid.
        /// </summary>
        public bool CheckCanPurchaseItem(InstancedItem item, bool canRemoveGold = true)
        {
            var buyPrice = GetBuyPrice(item);
            if (!CheckEnoughPrice(buyPrice))
            {
                return false;
            }

            if (canRemoveGold)
            {
                _unlockStatusProvider.ProcessEvent(new CollectorEvent()
                    {eventType = CollectorEventType.ItemPurchased, value = 1});

                if (item.ItemData is InventoryWeaponData)
                {
                    _weaponsBoughtOnFloor++;
                }

                var shopLevel = Mathf.Max(0, _levelSpawner.CurrentLevel);
                item.AcquiredAtFloor = shopLevel;
                _characterActor.RemoveGold(buyPrice, true);
                itemRollService.RegisterPurchase(item);
            }
            
        

            return true;
        }

        /// <summary>
        /// HP payers are checked by the stat provider's HP condition; everyone else must have gold
        /// at least equal to the price.
        /// </summary>
        public bool CheckEnoughPrice(float buyPrice)
        {
            // pharmercy buy Item
            if (_characterStatProvider.CanPayHpToBuyItem)
            {
                if (!_characterStatProvider.CheckConditionPayHpToBuyItem(buyPrice))
                {
                    return false;
                }
            }
            // normal way buy Item
            else if (buyPrice > _characterStatProvider.Gold)
            {
                return false;
            }

            return true;
        }

        public void SetStatFlicker(string id)
        {
            if (uiStatPanel == null)
            {
                return;
            }

            uiStatPanel.SetStatFlicker(id);
        }

        /// <summary>
        /// Returns Vector2Int.zero, the same value as the grid's origin cell, when the screen point
        /// can't be converted or lands outside the grid.
        /// </summary>
        public Vector2Int ScreenPositionToInventoryPosition(Vector2 screenPos)
        {
            if (characterInventoryGrid.ConvertScreenPointToGridPosition(screenPos, out var point) &&
                characterInventoryGrid.Grid.Contains(point))
            {
                return point;
            }

            return Vector2Int.zero;
        }

        #region HighlightEventHandle

        /// <summary>
        /// Applies the same highlight state to the roll and next-level buttons and to the level-up
        /// controller's reroll button.
        /// </summary>
        private void HighlightStateTransition(bool isHighlight)
        {
            btnRoll.GetComponent<CustomHighlight>().UpdateHighlight(isHighlight);
            btnNextLevel.GetComponent<CustomHighlight>().UpdateHighlight(isHighlight);
            uiLevelupController.HighlightButtonRerollStateTransition(isHighlight);
        }

        public void HighlightBtnRoll(bool isHighlight)
        {
            btnRoll.GetComponent<CustomHighlight>().UpdateHighlightController(isHighlight);
        }

        public void HighlightBtnNextLevel(bool isHighlight)
        {
            btnNextLevel.GetComponent<CustomHighlight>().UpdateHighlightController(isHighlight);
        }

        #endregion

        /// <summary>
        /// Starts level-up slot selection for the given number of slots only when the provider
        /// accepts the current grid. Otherwise nothing happens.
        /// </summary>
        public void ExpandInventory(int slots)
        {
            var isNoBlockingShape = _levelUpProvider.CanBeginLevelUp(characterInventoryGrid);
            if (isNoBlockingShape)
            {
                _levelUpProvider.BeginLevelUp(slots, characterInventoryGrid);
            }
        }

        /// <summary>
        /// Coroutines started for deferred deactivate feedbacks; Hide stops them all and clears the
        /// list.
        /// </summary>
        private List<Coroutine> _coroutines = new List<Coroutine>();

        private void CheckI2Translation()
        {
            foreach (var item in inventoryItemManifest.items)
            {
                InstancedItem itemInstance = new InstancedItem(item, ItemRarity.Junk);
                Debug.Log("Getting translation for item " + item);
                string tooltipDesc =
                    TranslationUtil.GetTermDescription(item, itemInstance, null, null, true);
                Debug.Log("Getting translation for item " + item + " -> " + tooltipDesc);
            }
        }
        
        /// <summary>
        /// Shows the translated label with the difficulty's name in its colour. When no difficulty
        /// modifier is set, it shows ???.
        /// </summary>
        private void UpdateDiffText()
        {
            var diff = _gameStateProvider.CurrentDifficultyModifier;
            if (diff)
            {
                var set = TranslationUtil.GetTermTranslationSafe("UI_Starting_Selection_Difficulty");
                var target =  $"<color=#{RGUtility.ColorToHex(diff.color)}>{diff.NameUI}</color>";
                txtDiff.text = $"{set} {target}";
            }
            else
            {
                txtDiff.text = $"???";
            }
        }

        /// <summary>
        /// Only grid items get their affected stats highlighted; any other shown item is ignored.
        /// </summary>
        private void HighlightItemChangedStats()
        {
            var item = uiItemInfo.CurrentShownItem as GridPlacedItem;
            if (item != null)
            {
                uiStatPanel.HighlightItemAffectedStats(item.InstancedItem);
            }
        }
    }
}
