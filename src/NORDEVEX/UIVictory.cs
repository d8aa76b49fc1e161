/*
 * Runs the end-of-run victory flow. Awake resolves services from the shared container once and
 * subscribes to the master state machine and the GameStateMachine singleton. Entering the Victory
 * state sends unlock events, saves per-character difficulty progress, grants meta currency,
 * reveals the hidden root and fills the end-game grid. Entering any other state, or any master
 * state other than InGame, hides the root again. A separate game event makes the victory buttons
 * clickable, and two public actions open the store page or return to the main menu.
 */
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Victory screen: on the Victory state it reports unlock events, saves difficulty progress,
    /// grants the completion reward and shows the end-game grid.
    /// </summary>
    public class UIVictory : MonoBehaviour, MMEventListener<MMGameEvent>
    {
        /// <summary>
        /// Set on the first Initialization call; OnDestroy also reads it to know whether there are
        /// subscriptions to remove.
        /// </summary>
        private bool _initialized;

        [Header("Elements")] 
        [SerializeField] private Transform _rootTransform;
        /// <summary>
        /// Only the direct children of this transform are scanned for Button components.
        /// </summary>
        [SerializeField] private Transform buttonGroup;
        
        [Header("Set Up Grid When Victory")]
        [SerializeField] private GridEndGameController gridEndGameController;

        [Header("Wishlist")]
        [SerializeField]
        private Button btnWishlist;
        [SerializeField]
        private TextMeshProUGUI txtWishlist;

        /// <summary>
        /// These services stay null until Initialization runs, so every handler depends on Awake
        /// having run first.
        /// </summary>
        IGameStateProvider _gameStateProvider;
        ICursorManager _cursorManager;
        ISoundPlayer _soundPlayer;
        IUnlockStatusProvider _unlockStatusProvider;
        ICharacterStatProvider _characterStatProvider;
        ICharacterActor _characterActor;
        MasterGameStateMachine _masterGameStateMachine;

        private void Awake() {
            Initialization();
        }

        /// <summary>
        /// Guarded so it resolves services and subscribes only once.
        /// </summary>
        void Initialization()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _unlockStatusProvider = CoreLifetimeScope.SharedContainer.Resolve<IUnlockStatusProvider>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();

            _masterGameStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            _masterGameStateMachine.OnStateChange += HandleMasterStateChange;
            // Unlike OnDestroy, this line assumes GameStateMachine.Instance already exists when
            // Awake runs.
            GameStateMachine.Instance.onStateEnter += HandleStateEnter;

            // Hidden until the Victory state is entered.
            _rootTransform.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // Skipping the unsubscription when Initialization never ran means the service fields
            // are never read while null.
            if (_initialized)
            {
                _masterGameStateMachine.OnStateChange -= HandleMasterStateChange;
                // The null check lets teardown go on when the singleton no longer exists.
                if (GameStateMachine.Instance != null)
                    GameStateMachine.Instance.onStateEnter -= HandleStateEnter;
            }
        }
        
        void OnEnable()
        {
            // Listening follows this component's enabled state, not the root's active state, so
            // the event can arrive while the screen is hidden.
            this.MMEventStartListening<MMGameEvent>();
        }
        
        void OnDisable()
        {
            this.MMEventStopListening<MMGameEvent>();
        }

        void HandleMasterStateChange(MasterGameState state)
        {
            // Leaving gameplay, such as returning to the menu, hides the screen.
            if (state != MasterGameState.InGame)
            {
                _rootTransform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Handles every state entry. For example, Victory shows the screen, while a later entry
        /// into any other state hides it if it is still showing.
        /// </summary>
        void HandleStateEnter(StateID stateID)
        {
            if (stateID == StateID.Victory)
            {
                // The wishlist visibility is recomputed on every Victory entry, so it always
                // follows the current GameConfig.
                bool isStandalone = _gameStateProvider.GameConfig.buildTarget == BuildTarget.Standalone;
                // The wishlist button and its label appear only on standalone builds.
                btnWishlist.gameObject.SetActive(isStandalone);
                txtWishlist.gameObject.SetActive(isStandalone);

                // Unlock events are sent before difficulty is saved and the screen is shown.
                ProcessVictoryQuest(1);
                ProcessDifficulty();
                _rootTransform.gameObject.SetActive(true);
                gridEndGameController.ShowInventoryGridEndGame();
            }
            else
            {
                // The activeSelf check keeps a non-victory state from toggling a root that is
                // already hidden.
                if (_rootTransform.gameObject.activeSelf)
                {
                    _rootTransform.gameObject.SetActive(false);
                }
            }
        }
        
        public void OnMMEvent(MMGameEvent eventType)
        {
            // Buttons become interactable only when this game event arrives; nothing here disables
            // them.
            if (eventType.EventName == "SetButtonsVictoryInteractable")
            {
                SetButtonsInteractable(true);
            }
        }
        
        private void SetButtonsInteractable(bool interactable)
        {
            // Children without a Button are passed over, so spacers or labels in the group are
            // left as they are.
            foreach (Transform child in buttonGroup)
            {
                Button childButton = child.GetComponent<Button>();
                // Unity's boolean conversion of Object treats both a missing and a destroyed
                // component as false.
                if (childButton)
                {
                    childButton.interactable = interactable;
                }
            }
        }
        
        public void ActionWishList()
        {
            // The link comes from GameConfig.appSteamURL; only standalone builds show the button
            // that calls this.
            Application.OpenURL(_gameStateProvider.GameConfig.appSteamURL);
        }

        public void ActionMainMenu()
        {
            // The cursor flag is cleared after the main-menu request, so the next character setup
            // has to set it again.
            _gameStateProvider.GoToMainMenu();
            _cursorManager.IsCharacterInitialized = false;
        }

        private void ProcessVictoryQuest(int value)
        {
            // The caller passes 1 as value, so each completed run counts once toward CompleteRun
            // and toward CompleteRunWithCharacter.
            _unlockStatusProvider.ProcessEvent(new Collector.CollectorEvent {
                eventType = Collector.CollectorEventType.CompleteRun,
                value = value
            });

            _unlockStatusProvider.ProcessEvent(new Collector.CollectorEvent {
                eventType = Collector.CollectorEventType.CompleteRunWithCharacter,
                value = value,
                characterID = TAGameManager.Instance.CurrentCharacterData.characterID
            });

            // Sent one-based, so difficultyID 0 reports as 1.
            _unlockStatusProvider.ProcessEvent(new Collector.CollectorEvent {
                eventType = Collector.CollectorEventType.SetDifficulty,
                value = (int)_gameStateProvider.CurrentDifficultyModifier.difficultyID + 1
            });

            // The grid-based events are skipped when there is no stat provider, grid or
            // InventoryGrid component.
            var smcCharacterStatProvider = _characterStatProvider?.InventoryGrid?.GetComponent<InventoryGrid>();
            if (smcCharacterStatProvider != null)
            {
                _unlockStatusProvider.ProcessEvent(new Collector.CollectorEvent {
                    eventType = Collector.CollectorEventType.SetMaxWeaponsInSlot,
                    value = smcCharacterStatProvider.WeaponCount
                });

                // Each tag produces its own SetItemFromGrid event with value 1.
                foreach (var itemTag in smcCharacterStatProvider.CommonWeaponTagsAndMetaTags)
                {
                    _unlockStatusProvider.ProcessEvent(new Collector.CollectorEvent
                    {
                        eventType = Collector.CollectorEventType.SetItemFromGrid,
                        itemTag = itemTag,
                        value = 1
                    });
                }

                // Only when every weapon shares one rarity; that rarity is reported one-based.
                switch (smcCharacterStatProvider.AllWeaponsOfRarity(out ItemRarity itemRarity))
                {
                    // The false outcome has no case, so mixed rarities send no rarity event.
                    case true:
                        _unlockStatusProvider.ProcessEvent(new Collector.CollectorEvent {
                            eventType = Collector.CollectorEventType.SetAllWeaponOfRarity,
                            value = (int) itemRarity + 1,
                        });
                        break;
                }
            }
            DataManager.Instance.SaveDifficulty(new DifficultyCharacterData());
        }
        
        void ProcessDifficulty()
        {
            // For example, finishing a run on difficultyID 0 saves maxDifficulty 1 for the current
            // character.
            var difficultyCharacterData = new DifficultyCharacterData()
            {
                characterID = _gameStateProvider.CurrentCharacterData.characterID,
                maxDifficulty = _gameStateProvider.CurrentDifficultyModifier.difficultyID + 1
            };
            // Records one above the completed difficulty ID as the character's maxDifficulty; the
            // save is not awaited.
            DataManager.Instance.SaveDifficulty(difficultyCharacterData);

            // The reward comes from the active difficulty modifier, so harder modifiers can grant
            // different amounts.
            int material1 = _gameStateProvider.CurrentDifficultyModifier.completionReward.material1;
            // Grants the difficulty's material1 completion reward as meta currency.
            _characterActor.AddMetaCurrency(material1, true);
        }
    }
}
