using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using BackendlessAPI;
using MoreMountains.Tools;
using NORDEVEX;
using NORDEVEX.FSM;
using Unity.Entities;
using UnityEngine;
using VContainer;
using Xunit;

// A run through the managers as the game joins them: the scene of Resources/Scene.json booted, the menu's start, the
// tower gate's "EnterGate", the floor won, the next floor, the hero's death and the final boss's.
public class RunFlowTests
{
    static T Get<T>() => CoreLifetimeScope.SharedContainer.Resolve<T>();
    static GameStateMachine Fsm => GameStateMachine.Instance;
    static MasterGameStateMachine Master => Get<MasterGameStateMachine>();
    static ILevelSpawner Level => Get<ILevelSpawner>();
    static IReadOnlyDictionary<string, object>[] Runs() => Backendless.Data.SavedRows("RunData").ToArray();

    static void FramesUntil(Func<bool> done, int limit)
    {
        for (int n = 0; n < limit && !done(); n++) Host.Frame();
        Assert.True(done(), "not reached in " + limit + " frames");
    }

    // The scene booted afresh, Start in the menu (its fade), then the hero walks through the tower gate.
    static void StartRun()
    {
        Host.Reset();
        PlayerSession.NewSaveFolder();
        using (var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(Host.ResourcesRoot, "Scene.json"))))
            Host.LoadScene(doc.RootElement.GetProperty("roots").EnumerateArray().Select(e => e.GetString()).ToArray());
        Host.Frames(10);
        UnityEngine.Object.FindObjectOfType<MainMenuManager>().StartGame();
        FramesUntil(() => Master.CurrentState == MasterGameState.StartArea, 300);
        Host.Frames(10);
        MMGameEvent.Trigger("EnterGate");
        FramesUntil(() => Level.IsLevelStarted, 300);
    }

    // The floor's waves given up (as the dev key does) and the shop's next floor taken once it shows.
    static void WinFloorAndGoOn()
    {
        UnityEngine.Object.FindObjectOfType<AutoSpawnManager>().WinFloor();
        FramesUntil(() => Fsm.IsState(StateID.InventoryManagement), 1200);
        TAGameManager.Instance.ProceedToNextLevel();
        FramesUntil(() => Level.IsLevelStarted && Fsm.IsState(StateID.Normal), 300);
    }

    static void KillHero()
    {
        var hero = UnityEngine.Object.FindObjectOfType<CharacterManager>();
        for (int i = 0; i < 100 && !Fsm.IsState(StateID.GameOver); i++) { hero.AddDamage(1000f); Host.Frames(30); }
        Assert.True(Fsm.IsState(StateID.GameOver));
    }

    [Fact]
    public void ADeathBeforeFloorFourIsNotUploaded()
    {
        StartRun();
        WinFloorAndGoOn();
        WinFloorAndGoOn();
        KillHero();
        Assert.Empty(Runs());
    }
}
