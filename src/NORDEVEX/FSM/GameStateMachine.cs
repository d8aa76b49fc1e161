using System;
using UnityEngine;
using VContainer;

namespace NORDEVEX.FSM
{
    /// <summary>
    /// The in-run state machine. ChangeState follows each state's allowed next states and reports
    /// whether it moved; ForceChangeState moves whatever the current state. On a change onStateExit
    /// gets (from, to), then onStateEnter gets the new id, then the caller's callback runs.
    /// </summary>
    [DefaultExecutionOrder(-4000)]
    public class GameStateMachine : MonoBehaviour
    {
        public static GameStateMachine Instance;

        // Normal may be entered again: a restarted run loads its first floor on entering Normal
        // while the master state change has already forced it.
        public GameState stateNormal = new GameState(StateID.Normal,
            StateID.Normal, StateID.Pause, StateID.LevelVictoryWait, StateID.Victory, StateID.GameOver);
        public GameState statePause = new GameState(StateID.Pause,
            StateID.Normal, StateID.PopUp, StateID.GameOver);
        public GameState popupState = new GameState(StateID.PopUp,
            StateID.Pause, StateID.Normal);
        public GameState inventoryManagementState = new GameState(StateID.InventoryManagement,
            StateID.Normal);
        public GameState stageVictoryStage = new GameState(StateID.LevelVictoryWait,
            StateID.InventoryManagement, StateID.Victory, StateID.GameOver);
        public GameState victoryState = new GameState(StateID.Victory);
        public GameState gameoverState = new GameState(StateID.GameOver,
            StateID.Normal);

        // Outside play: before the first run and in the main menu.
        private readonly GameState stateNone = new GameState(StateID.None, StateID.Normal);

        private GameState _currentState;
        private MasterGameStateMachine _masterStateMachine;

        public event Action<StateID> onStateEnter;
        public event Action<StateID, StateID> onStateExit;

        public GameState CurrentState => _currentState;
        public StateID CurrentStateID => _currentState.id;

        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }

            _currentState = stateNone;

            // Going back to the main menu leaves play, so the machine returns to None there.
            _masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            _masterStateMachine.OnStateChange += HandleMasterStateChange;
        }

        void OnDestroy()
        {
            if (_masterStateMachine != null)
            {
                _masterStateMachine.OnStateChange -= HandleMasterStateChange;
            }

            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void HandleMasterStateChange(MasterGameState state)
        {
            if (state == MasterGameState.MainMenu)
            {
                ForceChangeState(stateNone);
            }
        }

        public bool IsState(StateID state) => CurrentStateID == state;

        public string CurrentStateName() => CurrentStateID.ToString();

        public bool ChangeState(GameState state, Action onEntered = null)
        {
            if (state == null || !_currentState.CanChangeTo(state.id))
            {
                return false;
            }

            Enter(state, onEntered);
            return true;
        }

        public void ForceChangeState(GameState state, Action onEntered = null)
        {
            Enter(state, onEntered);
        }

        private void Enter(GameState state, Action onEntered)
        {
            var from = _currentState.id;
            onStateExit?.Invoke(from, state.id);
            _currentState = state;
            onStateEnter?.Invoke(state.id);
            onEntered?.Invoke();
        }
    }
}
