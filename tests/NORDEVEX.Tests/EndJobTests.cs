using System.Collections.Generic;
using System.Linq;
using BackendlessAPI;
using NORDEVEX;
using NORDEVEX.BossNewSystem;
using NORDEVEX.Collector;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using VContainer;
using Xunit;

// The end of a run as a user plays it with Player's commands: every floor played until its shop opens, the hero walking
// to the chest that falls in for its gold, in the shop the level-up points spent and the swords and bows the gold pays
// for bought, Next Floor, the last floor's final boss fought and beaten (elites met on the way), the victory screen, its
// Main Menu button, and back in the hub the seal statue that the win opened the next difficulty on.
public class EndJobTests
{
    const string Shop = "Game/Canvas/InventoryManagementScreen";
    const string Offers = "Game/Canvas/ShopItem3DPosition";
    const string Victory = "Game/Canvas/Victory/Root";
    const string MainMenu = "Game/MainMenuRoot/MenuCanvas/MainMenuScreen";

    static bool Shown(string path) => Host.FindByPath(path)?.activeInHierarchy == true;
    static T Get<T>() => CoreLifetimeScope.SharedContainer.Resolve<T>();
    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    static EntityManager EM => World.DefaultGameObjectInjectionWorld.EntityManager;

    // An elite (the staple elite waves' from floor three) that has dashed by the elite movement system.
    static bool EliteDashed() => EM.CreateEntityQuery(typeof(UnitStatComponent)).ToEntityArray(Allocator.Temp).Any(e => EM.GetComponentData<UnitMoveComponent>(e).isElite
        && EM.GetComponentData<UnitStatComponent>(e).enemyID == EnemyID.ELITE_Succubus_1 && EM.GetComponentData<EliteMovementComponent>(e).clampTravelDistance > 0);

    // In a shop the level-up points are spent, then the weapons that strike (no shields, no damage-less rings) that the
    // gold pays for are bought; with none of them offered the offers are rolled again, a few times at most, while the gold
    // pays a roll and a bow.
    const int RollAndBow = 2 + 12;

    public static IEnumerable<string> Shopping()
    {
        foreach (var c in ShopJobTests.SpendPoints()) yield return c;
        var screen = Host.FindByPath(Shop).GetComponent<UIInventoryManagementScreen>();
        for (int roll = 0; roll < 4; roll++)
        {
            var weapons = Host.FindByPath(Offers).GetComponentsInChildren<UIShopItem3D>()
                .Where(o => o.InstancedItem.ItemData is InventoryWeaponData w && !w.isShieldItem && w.damage.Any(d => d.baseDamage > 0)).ToList();
            if (!weapons.Any(o => screen.GetBuyPrice(o.InstancedItem) <= CharacterManager.Instance.Gold))
            {
                if (CharacterManager.Instance.Gold < RollAndBow) yield break;
                yield return "click " + Shop + "/BtnRoll";
                yield return "frames 2";
                continue;
            }
            foreach (var offer in weapons.Where(o => screen.GetBuyPrice(o.InstancedItem) <= CharacterManager.Instance.Gold))
            {
                yield return "click " + PathOf(offer.GetComponentInChildren<ButtonBuy>().transform);
                yield return "frames 2";
            }
            yield break;
        }
    }

    // On a floor the hero walks to a chest that has fallen in, as a user after its gold does (a press is 1/12 unit), and
    // stays by it while the sword breaks it.
    static IEnumerable<string> ToTheChest()
    {
        var hero = Host.FindByPath("Knight(Clone)")?.transform;
        var chest = UnityEngine.Object.FindObjectsOfType<Collider>().Select(c => c.transform).FirstOrDefault(t => t.name == "ChestCollider(Clone)");
        for (int i = 0; i < 24 && hero != null && chest != null; i++)
        {
            var d = chest.position - hero.position;
            if (Mathf.Abs(d.x) > 0.5f) yield return d.x > 0 ? "press Left Horizontal+" : "press Left Horizontal-";
            else if (Mathf.Abs(d.z) > 0.5f) yield return d.z > 0 ? "press Left Vertical+" : "press Left Vertical-";
            else yield break;
        }
    }

    [Fact]
    public void AKnightBuyingInTheShopsPlaysEveryFloorBeatsTheFinalBossOnFloorTwentyTheWinIsRecordedAndPaysMaterial2MainMenuGoesBackAndTheSealStatueStepsToTier1()
    {
        PlayerSession.NewSaveFolder();
        bool victoryShown = false, gameOver = false, eliteDashed = false, menuShown = false, victoryLeft = false;
        FinalBossController boss = null;
        int floor = -1, weapons = 0, eliteKills = 0;
        DifficultyID? won = null;
        MasterGameState afterVictory = default;
        IEnumerable<string> Script()
        {
            yield return "frames 10";
            UnityEngine.Object.FindObjectOfType<DPSTracker>().eventEliteKilled += n => eliteKills += n;
            yield return "click " + MainMenu + "/Buttons/Start";
            yield return "frames 60";
            foreach (var c in ShopJobTests.FromTheHubIntoTheGate()) yield return c;
            for (int n = 0; n < 60000 && !Shown(Victory) && !gameOver; n += 30)
            {
                eliteDashed = eliteDashed || EliteDashed();
                if (Shown(Shop))
                {
                    foreach (var c in Shopping()) yield return c;
                    yield return "click " + Shop + "/BtnNextLevel";
                }
                else foreach (var c in ToTheChest()) yield return c;
                yield return "frames 30";
                boss ??= UnityEngine.Object.FindObjectOfType<FinalBossController>();
                gameOver = GameStateMachine.Instance.IsState(StateID.GameOver);
            }
            victoryShown = Shown(Victory);
            floor = Get<ILevelSpawner>().CurrentLevel;
            weapons = UnityEngine.Object.FindObjectsOfType<StandardMeleeWeapon>().Count(w => w is not BossMeleeWeapon)
                      + UnityEngine.Object.FindObjectsOfType<StandardRangedWeapon>().Length;
            won = DataManager.Instance.SelectedDifficultyModifier?.difficultyID;
            yield return "click " + Victory + "/Buttons/MainMenu";
            yield return "frames 30";
            (afterVictory, menuShown, victoryLeft) = (Get<MasterGameStateMachine>().CurrentState, Shown(MainMenu), !Shown(Victory));
            yield return "click " + MainMenu + "/Buttons/Start";
            yield return "frames 60";
            foreach (var c in DifficultyJobTests.ToTheSealStatue()) yield return c;
            yield return "show Game/Canvas/HUD/Difficulty";
            yield return "show Game/Canvas/DifficultyInfo";
        }
        var shows = PlayerSession.Shows(PlayerSession.Play(Script()));

        Assert.False(gameOver, "the hero died on floor " + (floor + 1));
        Assert.True(victoryShown);
        Assert.Equal(19, floor);
        Assert.True(weapons > 1, "nothing was bought");
        Assert.NotNull(boss);
        Assert.True(eliteDashed, "no elite dashed");
        Assert.True(eliteKills > 0, "no elite's death was counted");
        // Material2 comes from the final boss's defeat; no condition that nothing raises holds the boss back.
        Assert.Equal(1, DataManager.Instance.GlobalGameData.material2);
        Assert.False(Get<IUnlockStatusProvider>().HasUncompletedCondition(CollectorEventType.RatGate));
        var run = Assert.Single(Backendless.Data.SavedRows("RunData"));
        Assert.True((bool)run["win"]);
        Assert.Equal(MasterGameState.MainMenu, afterVictory);
        Assert.True(menuShown);
        Assert.True(victoryLeft);
        // The run was played on Tier0; the win opened Tier1, which the seal statue in the hub then selects.
        Assert.Equal(DifficultyID.Tier0, won);
        Assert.Equal(DifficultyID.Tier1, DataManager.Instance.SelectedDifficultyModifier.difficultyID);
        // Shown in the configured Korean: "Hard" on the HUD, and on the statue's panel its reward and what it changes.
        Assert.Equal("Difficulty\n  Text  \"어려움\"", shows[0].TrimEnd());
        Assert.StartsWith("DifficultyInfo\n  Title  \"어려움\"\n  Content\n    TooltipLine(Clone)  \"도전 완료 보상:", shows[1]);
        Assert.Contains("TooltipLine(Clone)  \"적이 더 강해집니다\"\n    TooltipLine(Clone)  \"새로운 정예 적이 등장합니다\"", shows[1]);
        var hero = Get<IGameStateProvider>().CurrentCharacterData.characterID;
        var saved = ES3.Load("characterProgress", new List<DifficultyCharacterData>());
        Assert.Equal(DifficultyID.Tier1, saved.Find(x => x.characterID == hero).maxDifficulty);
    }

    const string GameOver = "Game/Canvas/GameOver/Root";

    // A run whose only weapon is sold in the shop after floor three: unarmed, the hero falls on a later floor.
    static IEnumerable<string> ToGameOver()
    {
        yield return "frames 10";
        yield return "click " + MainMenu + "/Buttons/Start";
        yield return "frames 60";
        foreach (var c in ShopJobTests.FromTheHubIntoTheGate()) yield return c;
        foreach (var c in UntilGameOver()) yield return c;
    }

    // The closest an unarmed hero's creeps came to their hit distance (RunJobTests.Gaps), and the bag sword's tooltip.
    static float closestGap;
    static string swordTooltip;

    static IEnumerable<string> UntilGameOver()
    {
        closestGap = float.MaxValue;
        bool unarmed = false;
        for (int n = 0; n < 40000 && !GameStateMachine.Instance.IsState(StateID.GameOver); n += 30)
        {
            if (unarmed) closestGap = RunJobTests.Gaps().Append(closestGap).Min();
            if (Shown(Shop))
            {
                if (Get<ILevelSpawner>().CurrentLevel == 2)
                {
                    foreach (var c in ShopJobTests.SpendPoints()) yield return c;
                    yield return "rclick " + Shop + "/InventoryGrid/Items/Item_Sword1_0_0/Sword1(Clone)";
                    swordTooltip = string.Join("\n", Host.FindByPath("Game/Canvas/ItemInfo/Content").GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text));
                    yield return "click Game/Canvas/ItemInfo/ContextMenu/Root/Sell";
                    unarmed = true;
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
        // The sword's crit chance, the weapon's 0.05 and the Knight's 5 points, shown as UIShopItem3D shows chances.
        Assert.Contains("치명타 확률 <color=#FFFFFF>10%</color>", swordTooltip);
        // The creeps walked up to the unarmed hero and stood at their hit distance, none inside it.
        Assert.InRange(closestGap, -0.05f, 0.05f);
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
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Hero>());   // the fallen hero is replaced, not left beside the new one
        Assert.False(Shown(GameOver));
        Assert.True(GameStateMachine.Instance.IsState(StateID.Normal));
        Assert.Equal(MasterGameState.MainGame, Get<MasterGameStateMachine>().CurrentState);
    }

    [Fact]
    public void CharacterSelectOnTheGameOverScreenGoesBackToTheHubWhoseNextRunSellsItsSwordInTheShop()
    {
        PlayerSession.NewSaveFolder();
        MasterGameState state = default;
        bool hub = false, gameOverShown = true;
        int goldBefore = 0, sellPrice = 0;
        SuperInventoryGrid Bag() => Host.FindByPath(Shop + "/InventoryGrid").GetComponent<SuperInventoryGrid>();
        IEnumerable<string> Script()
        {
            foreach (var c in ToGameOver()) yield return c;
            yield return "click " + GameOver + "/Buttons/CharacterSelect";
            yield return "frames 60";
            (state, hub, gameOverShown) = (Get<MasterGameStateMachine>().CurrentState, Shown("Game/StartArea"), Shown(GameOver));
            // The walk to the gate (keys) and the next run's first shop: its sword lies where the last right-click left the pointer.
            foreach (var c in ShopJobTests.FromTheHubIntoTheGate()) yield return c;
            for (int n = 0; n < 6000 && !Shown(Shop); n += 30) yield return "frames 30";
            foreach (var c in ShopJobTests.LootLanded()) yield return c;
            foreach (var c in ShopJobTests.SpendPoints()) yield return c;
            goldBefore = CharacterManager.Instance.Gold;
            sellPrice = Host.FindByPath(Shop).GetComponent<UIInventoryManagementScreen>().GetSellPrice(Bag().AllPlacedItems().Single().InstancedItem);
            yield return "rclick " + Shop + "/InventoryGrid/Items/Item_Sword1_0_0/Sword1(Clone)";
            yield return "click Game/Canvas/ItemInfo/ContextMenu/Root/Sell";
            yield return "frames 2";
        }
        PlayerSession.Play(Script());

        Assert.Equal(MasterGameState.StartArea, state);
        Assert.True(hub);
        Assert.False(gameOverShown);
        Assert.Empty(Bag().AllPlacedItems());
        Assert.Equal(goldBefore + sellPrice, CharacterManager.Instance.Gold);
    }
}
