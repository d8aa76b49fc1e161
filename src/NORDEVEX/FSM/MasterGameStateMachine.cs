using System;
using UnityEngine;

namespace NORDEVEX.FSM
{
    /// <summary>
    /// Holds the master state. Built once by the container (GameLifetimeScope registers it as a
    /// singleton) and shared by every manager that resolves it.
    /// </summary>
    public class MasterGameStateMachine
    {
        private MasterGameState _currentState = MasterGameState.None;
        private MasterGameState _previousState = MasterGameState.None;

        public MasterGameState CurrentState => _currentState;
        public MasterGameState PreviousState => _previousState;

        /// <summary>
        /// Raised on every call, also when the state stays the same, so a second LoadArea or
        /// StartRun still forces the in-run machine back to Normal.
        /// </summary>
        public event Action<MasterGameState> OnStateChange;

        public void ChangeState(MasterGameState state)
        {
            _previousState = _currentState;
            _currentState = state;

            Debug.Log($"Master state {_previousState} -> {_currentState}");

            OnStateChange?.Invoke(state);
        }
    }
}
