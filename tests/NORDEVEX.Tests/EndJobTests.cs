using System.Collections.Generic;
using System.Linq;
using BackendlessAPI;
using NORDEVEX;
using NORDEVEX.FSM;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using VContainer;
using Xunit;

// The end of a run as a user plays it with Player's commands: every floor played until its shop opens, Next Floor,
// the last floor (the mini boss's floor) won, the victory screen, and its Main Menu button.
public class EndJobTests
{
    const string Shop = "Game/Canvas/InventoryManagementScreen";
    const string Victory = "Game/Canvas/Victory/Root";
    const string MainMenu = "Game/MainMenuRoot/MenuCanvas/MainMenuScreen";

    static bool Shown(string path) => Host.FindByPath(path)?.activeInHierarchy == true;
    static T Get<T>() => CoreLifetimeScope.SharedContainer.Resolve<T>();

    static EntityManager EM => World.DefaultGameObjectInjectionWorld.EntityManager;
    static IEnumerable<Entity> Units() => EM.CreateEntityQuery(typeof(UnitStatComponent)).ToEntityArray(Allocator.Temp);

    // The profile's mini boss, on a difficulty without the final boss.
    static bool BossSpawned() => Units().Any(e => EM.GetComponentData<UnitStatComponent>(e) is var s && s.isBoss && s.enemyID == EnemyID.BOSS_LEVEL_10);

    // An elite (the staple elite waves' from floor three) that has dashed by the elite movement system.
    static bool EliteDashed() => Units().Any(e => EM.GetComponentData<UnitMoveComponent>(e).isElite
        && EM.GetComponentData<UnitStatComponent>(e).enemyID == EnemyID.ELITE_Succubus_1 && EM.GetComponentData<EliteMovementComponent>(e).clampTravelDistance > 0);

    [Fact]
    public void PlayingEachFloorAndNextFloorMeetsElitesAndTheMiniBossOnFloorTwentyWhoseWinEndsTheRunRecordsTheWinAndMainMenuGoesBackToTheMenu()
    {
        PlayerSession.NewSaveFolder();
        bool victoryShown = false, gameOver = false, boss = false, eliteDashed = false;
        int floor = -1, eliteKills = 0;
        IEnumerable<string> Script()
        {
            yield return "frames 10";
            UnityEngine.Object.FindObjectOfType<DPSTracker>().eventEliteKilled += n => eliteKills += n;
            yield return "click " + MainMenu + "/Buttons/Start";
            yield return "frames 60";
            for (int i = 0; i < 16; i++) yield return "press Left Vertical+";
            yield return "frames 2";
            yield return "press EnterGate";
            for (int n = 0; n < 60000 && !Shown(Victory) && !gameOver; n += 30)
            {
                boss = boss || Get<ILevelSpawner>().CurrentLevel == 19 && BossSpawned();
                eliteDashed = eliteDashed || EliteDashed();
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
        Assert.Equal(19, floor);
        Assert.True(boss, "no boss on the last floor");
        Assert.True(eliteDashed, "no elite dashed");
        Assert.True(eliteKills > 0, "no elite's death was counted");
        var run = Assert.Single(Backendless.Data.SavedRows("RunData"));
        Assert.True((bool)run["win"]);
        Assert.Equal(MasterGameState.MainMenu, Get<MasterGameStateMachine>().CurrentState);
        Assert.True(Shown(MainMenu));
        Assert.False(Shown(Victory));
    }

    const string GameOver = "Game/Canvas/GameOver/Root";

    // A run whose only weapon is sold in the shop after floor three: unarmed, the hero falls on a later floor.
    static IEnumerable<string> ToGameOver()
    {
        yield return "frames 10";
        yield return "click " + MainMenu + "/Buttons/Start";
        yield return "frames 60";
        for (int i = 0; i < 16; i++) yield return "press Left Vertical+";
        yield return "frames 2";
        yield return "press EnterGate";
        foreach (var c in UntilGameOver()) yield return c;
    }

    static IEnumerable<string> UntilGameOver()
    {
        for (int n = 0; n < 40000 && !GameStateMachine.Instance.IsState(StateID.GameOver); n += 30)
        {
            if (Shown(Shop))
            {
                if (Get<ILevelSpawner>().CurrentLevel == 2)
                {
                    // The floors' level-up points are spent first; the bag takes no clicks until then.
                    for (int i = 0; i < 5 && Shown(Shop + "/LevelUp/Panel"); i++)
                    {
                        yield return "click " + Shop + "/LevelUp/Panel/Buttons/ExpansionButton(Clone)";
                        yield return "frames 60";
                    }
                    yield return "rclick " + Shop + "/InventoryGrid/Items/Item_Sword1/Sword1(Clone)";
                    yield return "click Game/Canvas/ItemInfo/ContextMenu/Root/ContextMenuButton(Clone)";
                }
                yield return "click " + Shop + "/BtnNextLevel";
            }
            yield return "frames 30";
        }
        yield return "frames 30";
    }

    [Fact]
    public void AHeroWithoutAWeaponFallsTheGameOverScreenShowsTheLostRunIsUploadedAndMainMenuGoesBack()
    {
        PlayerSession.NewSaveFolder();
        bool gameOverShown = false;
        int floor = -1;
        IEnumerable<string> Script()
        {
            foreach (var c in ToGameOver()) yield return c;
            floor = Get<ILevelSpawner>().CurrentLevel;
            gameOverShown = Shown(GameOver);
            yield return "click " + GameOver + "/Buttons/MainMenu";
            yield return "frames 30";
        }
        PlayerSession.Play(Script());

        Assert.InRange(floor, 3, 19);
        Assert.True(gameOverShown);
        var run = Assert.Single(Backendless.Data.SavedRows("RunData"));
        Assert.False((bool)run["win"]);
        Assert.Equal(floor + 1, (int)run["floor"]);
        Assert.Equal(MasterGameState.MainMenu, Get<MasterGameStateMachine>().CurrentState);
        Assert.True(Shown(MainMenu));
        Assert.False(Shown(GameOver));
    }

    [Fact]
    public void RestartOnTheGameOverScreenStartsANewRunOnFloorOneWithTheHeroAlive()
    {
        PlayerSession.NewSaveFolder();
        IEnumerable<string> Script()
        {
            foreach (var c in ToGameOver()) yield return c;
            yield return "click " + GameOver + "/Buttons/Restart";
            yield return "frames 60";
        }
        PlayerSession.Play(Script());

        Assert.Equal(0, Get<ILevelSpawner>().CurrentLevel);
        Assert.True(Get<ILevelSpawner>().IsLevelStarted);
        Assert.False(CharacterManager.Instance.IsHeroDead);
        Assert.False(Shown(GameOver));
        Assert.True(GameStateMachine.Instance.IsState(StateID.Normal));
        Assert.Equal(MasterGameState.MainGame, Get<MasterGameStateMachine>().CurrentState);
    }

    [Fact]
    public void CharacterSelectOnTheGameOverScreenGoesBackToTheHub()
    {
        PlayerSession.NewSaveFolder();
        IEnumerable<string> Script()
        {
            foreach (var c in ToGameOver()) yield return c;
            yield return "click " + GameOver + "/Buttons/CharacterSelect";
            yield return "frames 60";
        }
        PlayerSession.Play(Script());

        Assert.Equal(MasterGameState.StartArea, Get<MasterGameStateMachine>().CurrentState);
        Assert.True(Shown("Game/StartArea"));
        Assert.False(Shown(GameOver));
    }
}
