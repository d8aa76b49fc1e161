using System.Collections.Generic;
using System.Linq;
using BackendlessAPI;
using NORDEVEX;
using NORDEVEX.FSM;
using UnityEngine;
using VContainer;
using Xunit;

// The end of a run as a user plays it with Player's commands: every floor played until its shop opens, Next Floor,
// the last floor won, the victory screen, and its Main Menu button.
public class EndJobTests
{
    const string Shop = "Game/Canvas/InventoryManagementScreen";
    const string Victory = "Game/Canvas/Victory/Root";
    const string MainMenu = "Game/MainMenuRoot/MenuCanvas/MainMenuScreen";

    static bool Shown(string path) => Host.FindByPath(path)?.activeInHierarchy == true;
    static T Get<T>() => CoreLifetimeScope.SharedContainer.Resolve<T>();

    [Fact]
    public void PlayingEachFloorAndNextFloorWinsTheRunOnFloorFiveRecordsTheWinAndMainMenuGoesBackToTheMenu()
    {
        PlayerSession.NewSaveFolder();
        bool victoryShown = false, gameOver = false;
        int floor = -1;
        IEnumerable<string> Script()
        {
            yield return "frames 10";
            yield return "click " + MainMenu + "/Buttons/Start";
            yield return "frames 60";
            for (int i = 0; i < 16; i++) yield return "press Left Vertical+";
            yield return "frames 2";
            yield return "press EnterGate";
            for (int n = 0; n < 30000 && !Shown(Victory) && !gameOver; n += 30)
            {
                if (Shown(Shop)) yield return "click " + Shop + "/BtnNextLevel";
                yield return "frames 30";
                gameOver = GameStateMachine.Instance.IsState(StateID.GameOver);
            }
            victoryShown = Shown(Victory);
            floor = Get<ILevelSpawner>().CurrentLevel;
            yield return "click " + Victory + "/Buttons/MainMenu";
            yield return "frames 30";
        }
        PlayerSession.Play(Script());

        Assert.False(gameOver, "the hero died on floor " + (floor + 1));
        Assert.True(victoryShown);
        Assert.Equal(4, floor);
        var run = Assert.Single(Backendless.Data.SavedRows("RunData"));
        Assert.True((bool)run["win"]);
        Assert.Equal(MasterGameState.MainMenu, Get<MasterGameStateMachine>().CurrentState);
        Assert.True(Shown(MainMenu));
        Assert.False(Shown(Victory));
    }
}
