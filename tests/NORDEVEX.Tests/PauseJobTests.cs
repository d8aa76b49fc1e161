/*
 * Tests the pause screen by driving a real run through PlayerSession.Play with lazily yielded
 * commands. Because each command is pulled only after the previous one has run, a script can read
 * game state between commands and assert on it mid-run. The small accessors read the shared
 * VContainer scope, the game's state machines, the ECS world and TAGameManager. Each test asserts
 * on these after its script ends. Every test starts from a new save folder so earlier progress
 * cannot change the hub or the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using NORDEVEX.FSM;
using Unity.Entities;
using UnityEngine;
using VContainer;
using Xunit;

// The pause screen of a run as a user plays it: a run started through the hub, then `press Pause Game` and the pause
// screen's buttons, typed into Player one command at a time (see RunJobTests).
public class PauseJobTests
{
    /// <summary>
    /// Paths are built by concatenation. Buttons ends in a slash so a button name can be appended
    /// directly.
    /// </summary>
    const string Pause = "Game/Canvas/Pause/Root";
    const string Buttons = Pause + "/Buttons/";
    const string Confirm = "Game/Canvas/ConfirmPopup";
    const string Settings = "Game/Canvas/Settings";
    const string Menu = "Game/MainMenuRoot/MenuCanvas/MainMenuScreen";

    // Menu -> Start -> hub, walk into the tower gate, play until floor 0 has started and its first enemy is out.
    static IEnumerable<string> ToHub() => new[] { "frames 10", "click " + Menu + "/Buttons/Start", "frames 60" };
    static IEnumerable<string> IntoTheRun()
    {
        foreach (var c in ToHub().Concat(Enumerable.Repeat("press Left Vertical+", 16))) yield return c;
        yield return "frames 2";
        yield return "press EnterGate";
        // The condition is re-read before each yield, after the previous 30 frames have run. The
        // script stops waiting once the floor has started and an enemy exists, or after 600 frames
        // (20 waits) if that never happens.
        for (int n = 0; n < 600 && !(Get<ILevelSpawner>().IsLevelStarted && EnemiesAlive() > 0); n += 30) yield return "frames 30";
    }
    /// <summary>
    /// Pause Game is pressed once the run is live, so every script built on Paused begins at the
    /// open pause screen.
    /// </summary>
    static IEnumerable<string> Paused() => IntoTheRun().Append("press Pause Game");

    static T Get<T>() => CoreLifetimeScope.SharedContainer.Resolve<T>();
    /// <summary>
    /// A missing object counts as not shown, the same as an inactive one.
    /// </summary>
    static bool Shown(string path) => Host.FindByPath(path)?.activeInHierarchy == true;
    static StateID State() => GameStateMachine.Instance.CurrentStateID;
    static MasterGameState Master() => Get<MasterGameStateMachine>().CurrentState;
    /// <summary>
    /// An enemy is counted as any entity with a UnitMoveComponent, queried fresh from the default
    /// world on each call.
    /// </summary>
    static int EnemiesAlive() => World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(typeof(UnitMoveComponent)).CalculateEntityCount();
    static float RunTime() => TAGameManager.Instance.RunTime;

    [Fact]
    public void PauseGameInARunFreezesItUnderThePauseScreenAndResumeLetsItGoOn()
    {
        PlayerSession.NewSaveFolder();
        float runTime = 0;
        Vector3 heroAt = default;
        // The locals are written inside the iterator while it runs, so the later asserts compare
        // against values taken at the moment the game was paused.
        IEnumerable<string> Script()
        {
            foreach (var c in Paused()) yield return c;
            yield return "show " + Pause + "/StatPanel/Content";
            runTime = RunTime();
            heroAt = UnityEngine.Object.FindObjectOfType<Hero>().transform.position;
            // Twenty move presses and 60 frames while paused must move neither the run clock nor
            // the hero.
            foreach (var c in Enumerable.Repeat("press Left Vertical+", 20)) yield return c;
            yield return "frames 60";
            Assert.Equal(StateID.Pause, State());
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Shown(Pause));
            Assert.Equal(runTime, RunTime());
            Assert.Equal(heroAt, UnityEngine.Object.FindObjectOfType<Hero>().transform.position);
            yield return "click " + Buttons + "Resume";
            yield return "frames 30";
        }
        var stats = PlayerSession.Shows(PlayerSession.Play(Script())).Single();

        // A row per stat of the StatManifest, the first the hero's vitality (its max health).
        Assert.Equal(Resources.Load<StatManifest>("Manifests/StatManifest").list.Sum(g => g.listStat.Count), stats.Split("StatValue(Clone)").Length - 1);
        // The vitality value shown is the hero's max health rounded down.
        Assert.StartsWith($"Content\n  StatValue(Clone)\n    Name  \"활력\"\n    Value  \"{Mathf.Floor(CharacterManager.Instance.MaxHealth)}\"", stats);
        Assert.Equal(StateID.Normal, State());
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Shown(Pause));
        Assert.True(RunTime() > runTime);
        Assert.Equal(MasterGameState.MainGame, Master());
    }

    [Fact]
    public void PauseGameRightAfterResumeShowsThePauseScreenAgainThoughItsHideWasStillRunning()
    {
        PlayerSession.NewSaveFolder();
        // Three frames after Resume, the hide is still in progress when Pause Game is pressed
        // again. The screen must still end up shown, with the game paused at time scale 0.
        PlayerSession.Play(Paused().Concat(new[] { "click " + Buttons + "Resume", "frames 3", "press Pause Game", "frames 30" }));

        Assert.Equal((StateID.Pause, 0f), (State(), Time.timeScale));
        Assert.True(Shown(Pause));
    }

    [Fact]
    public void SettingsFromThePauseScreenOpenInItsPlaceAndTheirBackReturnsToThePausedRun()
    {
        PlayerSession.NewSaveFolder();
        IEnumerable<string> Script()
        {
            foreach (var c in Paused()) yield return c;
            yield return "click " + Buttons + "Settings";
            yield return "frames 30";
            Assert.True(Shown(Settings));
            Assert.False(Shown(Pause));
            // Settings replace the pause panel without leaving the Pause state or restarting time.
            Assert.Equal((StateID.Pause, 0f), (State(), Time.timeScale));
            yield return "click " + Settings + "/Back";
            yield return "frames 30";
        }
        PlayerSession.Play(Script());

        Assert.False(Shown(Settings));
        Assert.True(Shown(Pause));
        Assert.Equal((StateID.Pause, 0f), (State(), Time.timeScale));
    }

    [Fact]
    public void MainMenuAsksFirstAndYesEndsTheRunAndShowsTheMainMenu()
    {
        PlayerSession.NewSaveFolder();
        int runEnds = 0;
        IEnumerable<string> Script()
        {
            foreach (var c in Paused()) yield return c;
            // The handler is subscribed only once the pause screen is open, so it counts just the
            // run end caused by this script's Yes.
            TAGameManager.Instance.OnRunEnd += () => runEnds++;
            yield return "click " + Buttons + "MainMenu";
            yield return "frames 30";
            yield return "show " + Confirm + "/Main/Message";
            // Before the answer, the popup holds the PopUp state and the run has not yet ended.
            Assert.Equal((MasterGameState.MainGame, StateID.PopUp, 0), (Master(), State(), runEnds));
            yield return "click " + Confirm + "/Main/Yes";
            yield return "frames 60";
        }
        var output = PlayerSession.Play(Script());

        // The question in the shipped config's language, Korean: "Exit to the main menu? This run will be lost."
        Assert.Equal("Message  \"메인 메뉴로 나가시겠습니까? 이번 도전은 사라집니다.\"", PlayerSession.Shows(output).Single().TrimEnd());
        Assert.Equal(MasterGameState.MainMenu, Master());
        Assert.True(Shown(Menu));
        Assert.False(Shown(Pause) || Shown(Confirm));
        // After Yes the run ends exactly once. The hero and all enemies are gone, time scale is
        // back to 1 and no transition is left running.
        Assert.Equal(1, runEnds);
        Assert.Null(UnityEngine.Object.FindObjectOfType<Hero>());
        Assert.Equal(0, EnemiesAlive());
        Assert.Equal(1f, Time.timeScale);
        Assert.False(TAGameManager.Instance.IsTransitioning);
    }

    [Fact]
    public void NoOrBackInTheExitQuestionReturnsToThePauseScreenWithTheRunKept()
    {
        PlayerSession.NewSaveFolder();
        IEnumerable<string> Script()
        {
            foreach (var c in Paused()) yield return c;
            // Both ways of declining are tried in turn on the same paused run. The answer is
            // passed as the assert message, so a failure names the command that caused it.
            foreach (var answer in new[] { "click " + Confirm + "/Main/No", "press Back" })
            {
                yield return "click " + Buttons + "MainMenu";
                yield return "frames 30";
                Assert.True(Shown(Confirm));
                yield return answer;
                yield return "frames 30";
                Assert.False(Shown(Confirm), answer);
                Assert.True(Shown(Pause), answer);
                Assert.Equal((StateID.Pause, 0f, MasterGameState.MainGame), (State(), Time.timeScale, Master()));
            }
        }
        PlayerSession.Play(Script());

        // After both refusals the run is intact: the hero exists and enemies remain.
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<Hero>());
        Assert.True(EnemiesAlive() > 0);
    }

    [Fact]
    public void BackResumesFromThePauseScreenButNotWhileTheSettingsAreOpenOverIt()
    {
        PlayerSession.NewSaveFolder();
        IEnumerable<string> Script()
        {
            foreach (var c in Paused()) yield return c;
            yield return "click " + Buttons + "Settings";
            // Back arrives in the same frame window as the Settings click, and the screen ignores
            // it. The settings stay open with the game still paused.
            yield return "press Back";
            yield return "frames 30";
            Assert.True(Shown(Settings));
            Assert.Equal((StateID.Pause, 0f), (State(), Time.timeScale));
            yield return "click " + Settings + "/Back";
            yield return "frames 30";
            // Once the settings are closed, the same Back resumes the run.
            yield return "press Back";
            yield return "frames 30";
        }
        PlayerSession.Play(Script());

        Assert.Equal((StateID.Normal, 1f), (State(), Time.timeScale));
        Assert.False(Shown(Pause));
    }

    [Fact]
    public void PauseGameInTheHubOpensThePauseScreenAndBackClosesIt()
    {
        PlayerSession.NewSaveFolder();
        // Shown and State are captured before Back closes the screen, because the asserts run
        // after the script ends.
        bool shown = false;
        StateID paused = default;
        IEnumerable<string> Script()
        {
            foreach (var c in ToHub()) yield return c;
            yield return "press Pause Game";
            yield return "frames 30";
            shown = Shown(Pause);
            paused = State();
            yield return "press Back";
            yield return "frames 30";
        }
        PlayerSession.Play(Script());

        Assert.True(shown);
        Assert.Equal(StateID.Pause, paused);
        // Pausing in the hub does not change the master state, which stays StartArea.
        Assert.Equal(MasterGameState.StartArea, Master());
        Assert.Equal((StateID.Normal, 1f), (State(), Time.timeScale));
        Assert.False(Shown(Pause));
    }

    // The hub asks nothing before leaving (UIPause confirms only in a run): Main Menu goes straight back.
    [Fact]
    public void MainMenuFromThePauseScreenInTheHubShowsTheMainMenuAndANewSessionFromThereStartsARun()
    {
        PlayerSession.NewSaveFolder();
        IEnumerable<string> Script()
        {
            foreach (var c in ToHub()) yield return c;
            yield return "press Pause Game";
            yield return "frames 30";
            yield return "click " + Buttons + "MainMenu";
            yield return "frames 60";
            Assert.Equal(MasterGameState.MainMenu, Master());
            Assert.True(Shown(Menu));
            Assert.False(Shown(Pause));
            // Leaving from the hub also hides the StartArea, so it cannot sit behind the menu.
            Assert.False(Shown("Game/StartArea"));
            foreach (var c in IntoTheRun()) yield return c;
        }
        var output = PlayerSession.Play(Script());

        // A run started from the menu after leaving the hub must print no exception.
        Assert.DoesNotContain("[Exception]", output);
        Assert.Equal((MasterGameState.MainGame, StateID.Normal), (Master(), State()));
        Assert.True(EnemiesAlive() > 0);
    }

    [Fact]
    public void AfterLeavingARunForTheMainMenuANewRunStartsThroughTheHubOnFloorZero()
    {
        PlayerSession.NewSaveFolder();
        IEnumerable<string> Script()
        {
            foreach (var c in Paused()) yield return c;
            yield return "click " + Buttons + "MainMenu";
            yield return "frames 30";
            yield return "click " + Confirm + "/Main/Yes";
            yield return "frames 60";
            Assert.Equal(MasterGameState.MainMenu, Master());
            foreach (var c in IntoTheRun()) yield return c;
            yield return "frames 120";
        }
        PlayerSession.Play(Script());

        Assert.Equal(MasterGameState.MainGame, Master());
        Assert.Equal(StateID.Normal, State());
        // After a run is abandoned, the next one starts on floor 0 with a single hero, so the old
        // hero is not left behind.
        Assert.Equal(0, Get<ILevelSpawner>().CurrentLevel);
        Assert.True(Get<ILevelSpawner>().IsLevelStarted);
        Assert.True(EnemiesAlive() > 0);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Hero>());
    }
}
