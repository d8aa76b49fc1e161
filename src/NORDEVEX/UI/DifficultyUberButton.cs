namespace NORDEVEX.UI
{
    /// <summary>
    /// The button of one difficulty on the starting-selection screen (see DifficultyButton).
    /// </summary>
    public class DifficultyUberButton : UberButton
    {
    }
}
