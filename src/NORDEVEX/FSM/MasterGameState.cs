namespace NORDEVEX.FSM
{
    /// <summary>
    /// The top-level mode of the single scene: main menu, the hub (start area) or a run. The run is
    /// called by several names in the files that read it; they are aliases of MainGame. Gameplay,
    /// the state in which the HUD shows the meta currencies, is the hub's.
    /// </summary>
    public enum MasterGameState
    {
        None = 0,
        MainMenu = 1,
        StartArea = 2,
        MainGame = 3,
        Editor = 4,
        UIGame = 5,

        InGame = MainGame,
        InActionGame = MainGame,
        Gameplay = StartArea,
        Event = MainGame,
    }
}
