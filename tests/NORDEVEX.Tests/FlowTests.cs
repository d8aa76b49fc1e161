using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NORDEVEX;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using Unity.Mathematics;
using UnityEngine;
using VContainer;
using Xunit;

// The game's scope publishes the managers it registers as CoreLifetimeScope's shared container; this one registers
// the services a test gives under their own type and their interfaces.
public class FlowScope : CoreLifetimeScope
{
    object[] services = System.Array.Empty<object>();

    protected override void Configure(IContainerBuilder builder)
    {
        _Instance = this;
        foreach (var service in services) builder.RegisterInstance(service).AsImplementedInterfaces().AsSelf();
    }

    public static void Start(params object[] services)
    {
        var go = new GameObject("FlowScope");
        go.SetActive(false);
        go.AddComponent<FlowScope>().services = services;
        go.SetActive(true);
    }

    // A fresh save folder, then DataManager booted as the scene boots it (its enemy manifest set as in the prefab).
    public static string NewSaveFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "nordevex-save-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Host.PersistentDataPath = dir;
        return dir;
    }

    public static DataManager BootDataManager()
    {
        typeof(DataManager).GetField("_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        var go = new GameObject("DataManager");
        go.SetActive(false);
        var dataManager = go.AddComponent<DataManager>();
        typeof(DataManager).GetField("enemyManifest", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(dataManager, Resources.Load<EnemyManifest>("Manifests/EnemyDataManifest"));
        go.SetActive(true);
        return dataManager;
    }
}

public class FlowTests
{
    [Fact]
    public void TheRunStateMachineTakesOnlyEachStatesNextStatesUnlessForcedAndTheMainMenuPutsItBackToNone()
    {
        Host.Reset();
        var master = new MasterGameStateMachine();
        FlowScope.Start(master);
        var fsm = new GameObject("GameStateMachine").AddComponent<GameStateMachine>();
        var seen = new List<string>();
        fsm.onStateExit += (from, to) => seen.Add($"exit {from}>{to}");
        fsm.onStateEnter += id => seen.Add($"enter {id}");

        Assert.Equal(StateID.None, fsm.CurrentStateID);
        Assert.False(fsm.ChangeState(fsm.statePause));
        Assert.True(fsm.ChangeState(fsm.stateNormal, () => seen.Add("entered")));
        Assert.Equal(new[] { "exit None>Normal", "enter Normal", "entered" }, seen);

        // A floor is cleared through the victory wait; the inventory screen leads only back to play.
        Assert.False(fsm.ChangeState(fsm.inventoryManagementState));
        Assert.True(fsm.ChangeState(fsm.stageVictoryStage));
        Assert.True(fsm.ChangeState(fsm.inventoryManagementState));
        Assert.False(fsm.ChangeState(fsm.statePause));
        Assert.True(fsm.ChangeState(fsm.stateNormal));
        Assert.True(fsm.ChangeState(fsm.statePause));
        Assert.True(fsm.ChangeState(fsm.gameoverState));
        Assert.False(fsm.ChangeState(fsm.victoryState));
        Assert.True(fsm.IsState(GameState.GameOver));

        fsm.ForceChangeState(fsm.victoryState);
        Assert.False(fsm.ChangeState(fsm.stateNormal));
        Assert.False(fsm.ChangeState(null));
        Assert.Equal("Victory", fsm.CurrentStateName());

        master.ChangeState(MasterGameState.MainMenu);
        Assert.Equal(StateID.None, fsm.CurrentStateID);
        Assert.Equal(MasterGameState.MainMenu, master.CurrentState);
    }

    [Fact]
    public void EachFloorLoadsItsOwnLevelDataAndFloorsPastTheManifestKeepTheLastDataAndScaling()
    {
        Host.Reset();
        var manifest = Resources.Load<LevelDataManifest>("Manifests/LevelDataManifest");
        for (int floor = 0; floor < 5; floor++) Assert.Equal(floor, manifest.GetLevelData(floor).level);
        Assert.Same(manifest.GetLevelData(4), manifest.GetLevelData(12));
        Assert.Equal(new float3(0, 1, 0), manifest.GetStatMod(7));
        Assert.Equal(2f, manifest.GetScaleFactor(7));
        Assert.Equal(1f, ScriptableObject.CreateInstance<LevelDataManifest>().GetScaleFactor(3));

        // A manifest out of floor order still finds each floor by its level.
        var shuffled = ScriptableObject.CreateInstance<LevelDataManifest>();
        shuffled.levelDatas = new List<LevelData> { manifest.GetLevelData(2), manifest.GetLevelData(0), manifest.GetLevelData(1) };
        Assert.Equal(new[] { 0, 1, 2 }, Enumerable.Range(0, 3).Select(f => shuffled.GetLevelData(f).level));
    }

    static (WaveGenerationProfile profile, LevelScores scores, StapleWaveTemplate staples) WaveData() => (
        Resources.Load<WaveGenerationProfile>("Manifests/Waves/WaveGenerationProfile"),
        Resources.Load<LevelScores>("Manifests/Waves/LevelScores"),
        Resources.Load<StapleWaveTemplate>("Manifests/Waves/StapleWaveTemplate"));

    static List<WaveConfig> Generate(int level, float duration, DifficultyModifierData difficulty = null, int seed = 7)
    {
        var (profile, scores, staples) = WaveData();
        difficulty ??= ScriptableObject.CreateInstance<DifficultyModifierData>();
        var generator = new EnemyWaveGenerator(profile, seed, difficulty, staples, false, false, ThemeType.Default);
        return generator.GenerateWaves(scores.GetScore(level), level, duration, staples.GetEliteCount(level), staples.stapleWaves);
    }

    [Fact]
    public void AFloorsBudgetIsSharedByStapleTemplateAndEliteWavesAndPricedWithTheFloorsScaling()
    {
        Host.Reset();
        // Floor 2: score 6 over 90 s is 540 points; the Subtract staple takes 0.2 (108), the five templated waves their
        // shares (0.3, 0.2, 0.2, 0.15, 0.15) of the 432 left. A Creep1 costs 5 x (1 + health mod 1) x scale 2 = 20, the
        // skeleton mage, weird bird and necromancer 8 x 2 x 2 = 32.
        var waves = Generate(2, 90f);
        Assert.Equal(7, waves.Count);
        var staple = waves[0].enemyConfigs.Single();
        var templated = waves.Skip(1).Take(5).Select(w => w.enemyConfigs.Single()).ToArray();
        var elite = waves[6].enemyConfigs.Single();

        Assert.Equal((EnemyID.Creep1, 5, SpawnMode.Burst), (staple.enemyID, staple.maxNumbers, staple.enemySpawnMode));
        Assert.InRange(staple.burstInterval, 4f, 6f);
        Assert.Equal(staple.burstInterval * 0.2f, staple.burstIntervalJitter, 4);
        Assert.Equal(new[] { (EnemyID.Creep1, 6), (EnemyID.Creep1, 4), (EnemyID.SkeletonMage, 3), (EnemyID.WeirdBird_1, 2), (EnemyID.SkeletonNecromancer_1, 2) },
            templated.Select(c => (c.enemyID, c.maxNumbers)));
        Assert.All(waves.Take(6).SelectMany(w => w.enemyConfigs), c => Assert.Equal((0.1f, 0.5f), (c.speedModifier, c.healthModifier)));

        // Start times: list order one second apart, except a construct with its own normalized start (0.5 of 90).
        Assert.Equal(new[] { 0f, 1f, 45f, 3f, 4f, 5f, 6f }, waves.Select(w => w.timeStart));
        Assert.Equal(new[] { 89f, 88f, 44f, 86f, 85f, 84f }, waves.Take(6).Select(w => w.enemyConfigs[0].spawnDuration));

        // The elite is the profile's, keeps one unit and stacks the floor's score mods on the elite defaults.
        Assert.True(elite.isElite);
        Assert.Equal((EnemyID.ELITE_Succubus_1, 1, 1f), (elite.enemyID, elite.maxNumbers, elite.spawnDuration));
        Assert.Equal(0.2f + 0.1f, elite.speedModifier, 4);
        Assert.Equal(3f + 0.5f, elite.healthModifier, 4);
        Assert.Equal(0.5f, elite.damageModifier);

        // Floor 0 has no elite and no mods: 120 points, staple 24 (5 units), the templated waves 28.8, 19.2, 19.2, 14.4
        // and 14.4 of the 96 left.
        var first = Generate(0, 60f);
        Assert.Equal(new[] { 5, 6, 4, 2, 2, 2 }, first.Select(w => w.enemyConfigs[0].maxNumbers));

        // A run's twenty floors, each as long as its level data says: every kind a wave names gets units, and from floor 2
        // on the elite comes (the last floor's boss wave asks the unlocks whether the tower is done).
        FlowScope.Start(Fake<IUnlockStatusProvider>.Make().Object);
        var levels = WaveData().profile.levelDataManifest;
        for (int level = 0; level < 20; level++)
        {
            var run = Generate(level, levels.GetLevelData(level).levelDuration).SelectMany(w => w.enemyConfigs).ToList();
            Assert.All(run, c => Assert.True(c.maxNumbers > 0, $"floor {level}: no {c.enemyID}"));
            Assert.Equal(level >= 2, run.Any(c => c.isElite && c.enemyID == EnemyID.ELITE_Succubus_1));
        }
    }

    [Fact]
    public void TheLastFloorsAddABossWaveAndTheFinalBossComesOnlyOnceTheRatGateIsDone()
    {
        Host.Reset();
        var unlocks = Fake<IUnlockStatusProvider>.Make().With("HasUncompletedCondition", true);
        FlowScope.Start(unlocks.Object);
        var final = ScriptableObject.CreateInstance<DifficultyModifierData>();
        final.isFinalBoss = true;

        Assert.Equal(7, Generate(18, 60f, final).Count);
        Assert.Equal(8, Generate(19, 60f, final).Count);
        Assert.Equal(EnemyID.IsDummy, Generate(19, 60f, final).Last().enemyConfigs.Single().enemyID);
        Assert.Equal(CollectorEventType.RatGate, unlocks.CallsTo("HasUncompletedCondition").Last()[0]);

        unlocks.With("HasUncompletedCondition", false);
        var boss = Generate(19, 60f, final).Last().enemyConfigs.Single();
        Assert.Equal((EnemyID.FINAL_BOSS_Sword, 1, SpawnLocationMode.Far), (boss.enemyID, boss.maxNumbers, boss.locationSpawnMode));
        // A difficulty without the final boss gets the profile's mini boss.
        Assert.Equal(EnemyID.BOSS_LEVEL_10, Generate(19, 60f).Last().enemyConfigs.Single().enemyID);
    }

    [Fact]
    public void ACorruptSaveIsRestoredFromItsBackupOrElseStartsOverEmpty()
    {
        Host.Reset();
        var dir = FlowScope.NewSaveFolder();
        var save = Path.Combine(dir, new ES3Settings().path);
        var dataManager = FlowScope.BootDataManager();
        dataManager.AddMaterial(7, 2);
        dataManager.CreateBackupSave();
        dataManager.AddMaterial(1, 0);

        Host.Reset();
        File.WriteAllText(save, "{ \"gameData\": ");
        dataManager = FlowScope.BootDataManager();
        Assert.Equal((7, 2), (dataManager.GlobalGameData.material1, dataManager.GlobalGameData.material2));
        Assert.Equal(7, ES3.Load<GlobalGameData>("gameData").material1);

        Host.Reset();
        File.WriteAllText(save, "not a save");
        dataManager = FlowScope.BootDataManager();
        Assert.True(dataManager.GlobalGameData.IsNull());
        Assert.False(File.Exists(save));
    }
}
