/*
 * Shows the game-over panel while the in-game state machine is in GameOver, with the end-game grid
 * filled in, and hides it once the master state leaves InGame. Awake resolves the services from
 * the shared container and subscribes to both state machines, and OnDestroy unsubscribes. The
 * button actions pass straight to the game state provider.
 */
using NORDEVEX.FSM;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Game-over screen: shown when the GameOver state is entered, with the run's bag on the end-game
    /// grid, and the ways on from a lost run: a new run, the hub's character choice, or the main menu.
    /// </summary>
    public class UIGameOver : MonoBehaviour
    {
        [SerializeField] private Transform _rootTransform;
        [SerializeField] private GridEndGameController gridEndGameController;

        IGameStateProvider _gameStateProvider;
        ICursorManager _cursorManager;
        MasterGameStateMachine _masterGameStateMachine;

        private void Awake()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();

            _masterGameStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            _masterGameStateMachine.OnStateChange += HandleMasterStateChange;
            GameStateMachine.Instance.onStateEnter += HandleStateEnter;

            // Starts hidden; only entering GameOver shows it.
            _rootTransform.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            _masterGameStateMachine.OnStateChange -= HandleMasterStateChange;
            // Instance is checked because it may already be null when this object is destroyed.
            if (GameStateMachine.Instance != null)
                GameStateMachine.Instance.onStateEnter -= HandleStateEnter;
        }

        void HandleMasterStateChange(MasterGameState state)
        {
            // Any master state other than InGame hides the panel, whatever in-game state was
            // entered last.
            if (state != MasterGameState.InGame)
            {
                _rootTransform.gameObject.SetActive(false);
            }
        }

        void HandleStateEnter(StateID stateID)
        {
            // Every state entry sets visibility, so entering any state other than GameOver hides
            // the panel.
            _rootTransform.gameObject.SetActive(stateID == StateID.GameOver);
            if (stateID == StateID.GameOver)
            {
                gridEndGameController.ShowInventoryGridEndGame();
            }
        }

        public void ActionRestart()
        {
            _gameStateProvider.RestartRun();
        }

        public void ActionCharacterSelect()
        {
            _gameStateProvider.GoToCharacterSelect();
            // The character flag is cleared here and for the main menu, but not on restart.
            _cursorManager.IsCharacterInitialized = false;
        }

        public void ActionMainMenu()
        {
            _gameStateProvider.GoToMainMenu();
            _cursorManager.IsCharacterInitialized = false;
        }
    }
}
