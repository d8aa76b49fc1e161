using System.Collections.Generic;
using NORDEVEX;
using NORDEVEX.FSM;
using UnityEngine;
using VContainer;
using Xunit;

// Choosing the difficulty in the hub: a won run (weapons bought in the shops, as in the victory test) opens the next
// one, and the seal statue steps to it.
public class DifficultyJobTests
{
    const string Shop = "Game/Canvas/InventoryManagementScreen";
    const string Victory = "Game/Canvas/Victory/Root";
    const string MainMenu = "Game/MainMenuRoot/MenuCanvas/MainMenuScreen";

    static bool Shown(string path) => Host.FindByPath(path)?.activeInHierarchy == true;

    [Fact]
    public void TheSealStatueStepsNothingOnAFreshSaveAndAfterAWinSelectsTier1WhichTheWinSavedAsTheCharactersMaxDifficulty()
    {
        PlayerSession.NewSaveFolder();
        DifficultyID? fresh = null, won = null;
        IEnumerable<string> Walk(string dir) { for (int i = 0; i < 20; i++) yield return "press Left Horizontal" + dir; }
        IEnumerable<string> Script()
        {
            yield return "frames 10";
            yield return "click " + MainMenu + "/Buttons/Start";
            yield return "frames 60";
            foreach (var c in Walk("+")) yield return c;
            yield return "frames 2";
            fresh = DataManager.Instance.SelectedDifficultyModifier?.difficultyID;
            foreach (var c in Walk("-")) yield return c;
            for (int i = 0; i < 16; i++) yield return "press Left Vertical+";
            yield return "frames 2";
            yield return "press EnterGate";
            for (int n = 0; n < 60000 && !Shown(Victory) && !GameStateMachine.Instance.IsState(StateID.GameOver); n += 30)
            {
                if (Shown(Shop))
                {
                    foreach (var c in EndJobTests.Shopping()) yield return c;
                    yield return "click " + Shop + "/BtnNextLevel";
                }
                yield return "frames 30";
            }
            won = DataManager.Instance.SelectedDifficultyModifier?.difficultyID;
            yield return "click " + Victory + "/Buttons/MainMenu";
            yield return "frames 30";
            yield return "click " + MainMenu + "/Buttons/Start";
            yield return "frames 60";
            foreach (var c in Walk("+")) yield return c;
            yield return "frames 2";
            yield return "show Game/Canvas/HUD/Difficulty";
            yield return "show Game/Canvas/DifficultyInfo";
        }
        var shows = PlayerSession.Shows(PlayerSession.Play(Script()));

        Assert.Equal(DifficultyID.Tier0, fresh);
        Assert.Equal(DifficultyID.Tier0, won);
        Assert.Equal(DifficultyID.Tier1, DataManager.Instance.SelectedDifficultyModifier.difficultyID);
        // Shown in the configured Korean: "Hard" on the HUD, and on the statue's panel its reward and what it changes.
        Assert.Equal("Difficulty\n  Text  \"어려움\"", shows[0].TrimEnd());
        Assert.StartsWith("DifficultyInfo\n  Title  \"어려움\"\n  Content\n    TooltipLine(Clone)  \"도전 완료 보상:", shows[1]);
        Assert.Contains("TooltipLine(Clone)  \"적이 더 강해집니다\"\n    TooltipLine(Clone)  \"새로운 정예 적이 등장합니다\"", shows[1]);
        var hero = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>().CurrentCharacterData.characterID;
        var saved = ES3.Load("characterProgress", new List<DifficultyCharacterData>());
        Assert.Equal(DifficultyID.Tier1, saved.Find(x => x.characterID == hero).maxDifficulty);
    }
}
