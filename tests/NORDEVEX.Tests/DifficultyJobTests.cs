using System.Collections.Generic;
using NORDEVEX;
using Xunit;

// Choosing the difficulty in the hub: on a fresh save the seal statue has no other difficulty to step to (after a won
// run it steps to the next one: the victory test in EndJobTests goes on to the statue).
public class DifficultyJobTests
{
    const string MainMenu = "Game/MainMenuRoot/MenuCanvas/MainMenuScreen";

    // From the hub's spawn to the seal statue.
    internal static IEnumerable<string> ToTheSealStatue()
    {
        for (int i = 0; i < 20; i++) yield return "press Left Horizontal+";
        yield return "frames 2";
    }

    [Fact]
    public void TheSealStatueStepsNothingOnAFreshSave()
    {
        PlayerSession.NewSaveFolder();
        IEnumerable<string> Script()
        {
            yield return "frames 10";
            yield return "click " + MainMenu + "/Buttons/Start";
            yield return "frames 60";
            foreach (var c in ToTheSealStatue()) yield return c;
        }
        PlayerSession.Play(Script());

        Assert.Equal(DifficultyID.Tier0, DataManager.Instance.SelectedDifficultyModifier?.difficultyID);
    }
}
