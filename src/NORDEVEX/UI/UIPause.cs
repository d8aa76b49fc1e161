/*
 * Pause screen driven by GameStateMachine: entering Pause shows the root with the stat panel, and
 * other states hide it after the stat panel's hide animation. Its buttons resume, open settings,
 * or leave for the main menu. During a MasterGameState Event, leaving first asks for confirmation
 * through the popup state and then plays a screen transition. The stat panel is built from the
 * StatManifest on the first pause, refreshed on each later pause, rebuilt when a character loads,
 * and updated on gold changes for one perk. Services come from CoreLifetimeScope's shared
 * container in Initialization, which Awake calls.
 */
using NORDEVEX.FSM;
using I2.Loc;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;
using VContainer;
using DG.Tweening;

namespace NORDEVEX.UI
{
    public class UIPause : MonoBehaviour
    {
        
        /// <summary>
        /// Guards Initialization so services are resolved and events subscribed only once;
        /// OnDestroy only unsubscribes when it is set.
        /// </summary>
        bool _initialized;
        [Header("Elements")]

        [SerializeField] Transform _rootTransform;

        [SerializeField] private Transform buttonGroup;

        [SerializeField] UIStatPanelV2 uiStatPanel;

        [SerializeField] private UISupportController uiSupportController;
        [SerializeField] private GameStateMachine gameStateMachine;
        [Header("SFX")]
        [SerializeField] private GameSoundID stingerSFX = GameSoundID.MenuNewItem;
        [SerializeField] private float inputInterval = 0.2f;
        [Header("Transition To MainMenu Config")]
        [SerializeField] private TransitionGraphicEffect transitionIn;
        [SerializeField] private TransitionGraphicEffect transitionOut;
        [SerializeField] private float durationIn;
        [SerializeField] private float durationOut;
        private ISoundPlayer _soundPlayer;
        private IPauseGame _pauseGame;
        private IGameStateProvider _gameStateProvider;
        private ICursorManager _cursorManager;
        private ICharacterStatProvider _characterStatProvider;
        private StatManifest _statManifest;
        public StatManifest StatManifest
        {
            get
            {
                // Loaded lazily from Resources and cached; while the load returns null, each
                // access tries again.
                if (_statManifest == null)
                {
                    _statManifest = Resources.Load<StatManifest>("Manifests/StatManifest");
                }
                return _statManifest;
            }
        }
        
        private ICharacterActor _characterActor;
        MasterGameStateMachine masterGameState;
        private IPopUpManager popupManager;
        /// <summary>
        /// Set after the first CreateStatPanel; later pauses only update values.
        /// </summary>
        bool _isStatPanelInitialized;

        private ITransitionManager _transitionManager;

        private void Awake()
        {
            Initialization();
        }

        private void Initialization()
        {
            if (_initialized)
                return;

            _initialized = true;

            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _pauseGame = CoreLifetimeScope.SharedContainer.Resolve<IPauseGame>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();

            // State entries drive showing and hiding; HandleStateEnter is the only place that
            // activates the root.
            GameStateMachine.Instance.onStateEnter += HandleStateEnter;

            // Starts hidden until Pause is entered.
            _rootTransform.gameObject.SetActive(false);
            masterGameState = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            popupManager = CoreLifetimeScope.SharedContainer.Resolve<IPopUpManager>();
            _characterStatProvider.eventCharacterLoaded += HandleCharacterLoaded;
            _transitionManager = CoreLifetimeScope.SharedContainer.Resolve<ITransitionManager>();
        }

        private void OnDestroy()
        {
            if (_initialized)
            {
                // GameStateMachine may already be gone during teardown, so it is checked first.
                if(GameStateMachine.Instance != null)
                    GameStateMachine.Instance.onStateEnter -= HandleStateEnter;                
                if (_characterStatProvider != null)
                {
                    _characterStatProvider.eventCharacterLoaded -= HandleCharacterLoaded;
                    _characterStatProvider.eventCharacterGoldUpdated -= UpdateGoldBasedStat;
                }
            }
        }

        private void HandleCharacterLoaded()
        {
            // Before the first pause there is no panel to rebuild; ShowPanel builds it then with
            // the current data.
            if (_isStatPanelInitialized)
            {
                CreateStatPanel(false, _characterStatProvider.CharacterStat, _characterStatProvider.CharacterData);
            }
        }

        private void HandleStateEnter(StateID stateID)
        {
            if (stateID == StateID.Pause)
            {
                _soundPlayer.PlayUISound(stingerSFX);
                ShowPanel();

                // The root is activated after ShowPanel has filled in the stats.
                _rootTransform.gameObject.SetActive(true);   

                if (uiSupportController != null)
                    uiSupportController.IsInteractive = true;
            }
            else
            {
                // During the main-menu transition the panel is left as it is; the transition
                // callback closes it. So it is while the exit confirmation (PopUp) is open: hiding
                // here would also hide that popup.
                if(gameStateMachine.IsState(StateID.Transition) || stateID == StateID.PopUp)
                {
                    return;
                }

                // The root stays active until the hide animation's callback runs.
                uiStatPanel.HideAnimated(() =>
                {
                    // The hide animation may finish after the root was already deactivated, for
                    // example by ActionSettings, or after Pause was entered again and reshowed it.
                    if(_rootTransform.gameObject.activeSelf && !gameStateMachine.IsState(StateID.Pause))
                    {
                        // Closes any popup together with the panel.
                        popupManager.Hide();
                        _rootTransform.gameObject.SetActive(false);
                    }
                });
            }
        }
        public void ActionResume()
        {
            _pauseGame.UnpauseGame();
        }

        public void ActionMainMenu()
        {
            // In the Event master state, leaving needs confirmation, shown only from Pause and
            // only when no popup is already showing.
            if (masterGameState.CurrentState == MasterGameState.Event)
            {
                if(!popupManager.IsShowing)
                {
                    if (gameStateMachine.IsState(StateID.Pause))
                    {
                        gameStateMachine.ChangeState(gameStateMachine.popupState, () => { });
                        ShowPopup();
                    }
                }
            }
            else
            {
                //Do nothing when transition is running
                if (gameStateMachine.IsState(StateID.Transition))
                {
                    return;
                }

                // Outside Event, leaving is immediate: unpause, go to the main menu, and mark the
                // character as not initialized for the cursor manager.
                _pauseGame.UnpauseGame();
                _gameStateProvider.GoToMainMenu();
                _cursorManager.IsCharacterInitialized = false;
            }
        }

        void ShowPopup()
        {
            if (uiSupportController != null)
                uiSupportController.IsInteractive = false;

            _gameStateProvider.IsTransitioning = false;
            
            var description = LocalizationManager.GetTermTranslation("UI_PopUp_Message_ExitToMenu");
            popupManager.ShowPopUpConfirm(description, OnConfirm: () =>
            {
                // On final victory, confirming just unpauses instead of transitioning.
                if(_gameStateProvider.IsFinalVictory)
                {
                    _pauseGame.UnpauseGame();
                    return;
                }

                _gameStateProvider.IsTransitioning = true;

                // Order: the transition in covers the screen, then the pause root closes and the
                // main menu is requested, then the transition out runs. IsTransitioning stays true
                // from confirm until the transition out finishes.
                _transitionManager.TransitionInDirection(transitionIn, durationIn, callbackAction: () =>
                {
                    _rootTransform.gameObject.SetActive(false);
                    _pauseGame.UnpauseGame();
                    _gameStateProvider.GoToMainMenu();
                    _cursorManager.IsCharacterInitialized = false;
  
                    _transitionManager.TransitionOutDirection(transitionOut, durationOut, callbackAction: () =>
                    {
                        _gameStateProvider.IsTransitioning = false;
                    });
                });
            }, Cancel: () =>
            {
                if (uiSupportController != null)
                    uiSupportController.IsInteractive = true;

                // Cancel returns to the Pause state after re-enabling the support controller.
                gameStateMachine.ChangeState(gameStateMachine.statePause, () => { });

                // Clears the selected UI object after inputInterval seconds of unscaled time, so
                // the wait still ends when the time scale is zero.
                StartCoroutine(WaitInputInterval());
            });
        }

        IEnumerator WaitInputInterval()
        {
            yield return new WaitForSecondsRealtime(inputInterval);
            EventSystem.current.SetSelectedGameObject(null);
        }

        public void ActionSettings()
        {
            // Hides the pause root before opening the settings screen.
            if (_rootTransform.gameObject.activeSelf)
            {
                _rootTransform.gameObject.SetActive(false);
            }
            TAGameManager.Instance.ShowUISettings();
        }

        void ShowPanel()
        {
            CharacterStat charStats = _characterActor.GetRealCharacterStat();

            if (!_isStatPanelInitialized)
            {
                CreateStatPanel(true, charStats, _characterStatProvider.CharacterData);
                _isStatPanelInitialized = true;
            }
            else
            {
                // Later pauses keep the existing rows and only refresh their values.
                uiStatPanel.UpdateStatValue(charStats);
            }

            uiStatPanel.UpdateCurrentHealth();
        }

        public void CreateStatPanel(bool initialSetup, CharacterStat characterStat, CharacterData characterData)
        {
            if (initialSetup)
            {
                uiStatPanel.Initialization();

                // Subscribed only on the initial setup, so later rebuilds don't add the handler
                // again; OnDestroy removes it.
                _characterStatProvider.eventCharacterGoldUpdated += UpdateGoldBasedStat;
            }

            // Each build starts from empty rows, so a rebuild on character load replaces rows
            // rather than appending.
            uiStatPanel.ClearContents();

            // Stat strings from the character data, looked up below by each manifest key other
            // than the two health keys.
            var _characterStat = CharacterStat.GetListStat(characterData.stat);
            foreach (var listStat in StatManifest.list)
            {
                foreach (var c in listStat.listStat)
                {
                    if (c.key == "currentHealth")
                    {
                        // Health rows use the live CharacterManager values rounded down, so 87.6
                        // shows as 87.
                        uiStatPanel.CreateStatValue(c, Mathf.Floor(CharacterManager.Instance.Health).ToString());
                        uiStatPanel.UpdateCurrentHealth();
                    }
                    else if (c.key == "maxHealth")
                    {
                        uiStatPanel.CreateStatValue(c, Mathf.Floor(CharacterManager.Instance.MaxHealth).ToString());
                        uiStatPanel.UpdateMaxHealth();
                    }
                    else
                    {
                        uiStatPanel.CreateStatValue(c, _characterStat[c.key]);
                    }
                }

                // A 20-unit gap after each manifest group.
                uiStatPanel.CreateSpace(20);
            }

            // Finally overwrites the values with the given stat.
            uiStatPanel.UpdateStatValue(characterStat);

        }

        void UpdateGoldBasedStat(int gold)
        {
            bool HasGoldPerk(CharacterData data)
            {
                // Only characters with an OldAndWealthy perk resolved by AccumulatedGoldConverter
                // get a refresh on gold changes.
                return Enumerable.Any(data.perks, x => x.perkType == CharacterPerk.PerkType.OldAndWealthy && x.resolver is AccumulatedGoldConverter);
            }

            // Skipped while this object is inactive; the next pause refreshes the values through
            // ShowPanel.
            if (!gameObject.activeSelf)
                return;

            if (HasGoldPerk(_characterStatProvider.CharacterData))
            {
                uiStatPanel.UpdateStatValue(_characterActor.GetRealCharacterStat());
            }
        }
    }
}
