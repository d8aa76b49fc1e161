namespace NORDEVEX.FSM
{
    /// <summary>
    /// States of the in-run GameStateMachine. None is the state outside play (start-up and the main
    /// menu); Normal is free play. The files that read states call some of them by other names,
    /// declared below as aliases with the same value.
    /// </summary>
    public enum StateID
    {
        None = 0,
        Normal = 1,
        Pause = 2,
        PopUp = 3,
        LevelVictoryWait = 4,
        InventoryManagement = 5,
        Victory = 6,
        GameOver = 7,
        Transition = 8,
        GameplayTutorial = 9,

        Home = None,
        MAIN_MENU = None,
        GAME_EXIT = None,
        Combat = Normal,
        Gameplay = Normal,
        GamePlaying = Normal,
        Playing = Normal,
        PlayingState = Normal,
        GAME_PLAY = Normal,
        Running = Normal,
        GAME_OVER = GameOver,
    }
}
