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
        }
        PlayerSession.Play(Script());

        Assert.Equal(DifficultyID.Tier0, fresh);
        Assert.Equal(DifficultyID.Tier0, won);
        Assert.Equal(DifficultyID.Tier1, DataManager.Instance.SelectedDifficultyModifier.difficultyID);
        var hero = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>().CurrentCharacterData.characterID;
        var saved = ES3.Load("characterProgress", new List<DifficultyCharacterData>());
        Assert.Equal(DifficultyID.Tier1, saved.Find(x => x.characterID == hero).maxDifficulty);
    }
}
