namespace NORDEVEX.UI
{
    /// <summary>
    /// What a main-menu button does: the screen's StartGame, ContinueGame, OptionsGame and
    /// ExitGame, and opening the credits.
    /// </summary>
    public enum UIMainScreenButtonType
    {
        Start,
        Continue,
        Options,
        Credits,
        Exit
    }
}
