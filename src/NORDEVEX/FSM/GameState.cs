using System;
using System.Collections.Generic;

namespace NORDEVEX.FSM
{
    /// <summary>
    /// One state of the GameStateMachine: its id and the states it may change to without being
    /// forced. The constants name the ids the way TAGameManager reads them; EndOfLevel is the
    /// inventory-management screen between two floors.
    /// </summary>
    [Serializable]
    public class GameState
    {
        public const StateID Normal = StateID.Normal;
        public const StateID Paused = StateID.Pause;
        public const StateID PopUp = StateID.PopUp;
        public const StateID LevelVictoryWait = StateID.LevelVictoryWait;
        public const StateID EndOfLevel = StateID.InventoryManagement;
        public const StateID Victory = StateID.Victory;
        public const StateID GameOver = StateID.GameOver;

        public StateID id;
        public List<StateID> nextStates = new List<StateID>();

        public GameState()
        {
        }

        public GameState(StateID id, params StateID[] nextStates)
        {
            this.id = id;
            this.nextStates = new List<StateID>(nextStates);
        }

        public bool CanChangeTo(StateID state) => nextStates.Contains(state);

        public override string ToString() => id.ToString();
    }
}
