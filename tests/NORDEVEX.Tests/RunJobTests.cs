using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using NORDEVEX.FSM;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Xunit;

// The run-side jobs as a user plays them: the scene as Player/ loads it, driven with the commands typed into Player.
// Like a user watching the screen, a test types its next command only once the last one has run (Play reads the
// commands lazily), so a floor is played until it has ended rather than for a fixed number of frames.
public class RunJobTests
{
    const string Shop = "Game/Canvas/InventoryManagementScreen";
    const string Map = "show Game/Managers/LevelManager/Map Transform";

    // Menu -> Start -> hub, walk up to the tower gate and enter it.
    static IEnumerable<string> ToHub() => new[] { "frames 10", "click Game/MainMenuRoot/MenuCanvas/MainMenuScreen/Buttons/Start", "frames 60" };
    static IEnumerable<string> IntoTheGate() => ToHub().Concat(Enumerable.Repeat("press Left Vertical+", 16)).Concat(new[] { "frames 2", "press EnterGate" });

    static IEnumerable<string> FramesUntil(Func<bool> done, int limit)
    {
        for (int n = 0; n < limit && !done(); n += 30) yield return "frames 30";
    }

    static T Get<T>() => CoreLifetimeScope.SharedContainer.Resolve<T>();
    static int EnemiesAlive() => World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(typeof(UnitMoveComponent)).CalculateEntityCount();
    static bool Shown(string path) => Host.FindByPath(path)?.activeInHierarchy == true;
    static bool InState(StateID id) => GameStateMachine.Instance.IsState(id);
    static int Kills() => UnityEngine.Object.FindObjectOfType<DPSTracker>().KillCount;
    static string MapShown(string output) => PlayerSession.Shows(output).Last();

    // Entering the hub selects its hero (the default Knight), so the Knight's statue has nothing to swap; the Ranger's statue,
    // north-west of it, swaps the hero for the Ranger, with whose stats, perks (Dodge, Attack Speed per weapon, a Shield) and bag
    // the run then starts.
    [Fact]
    public void TheHubSelectsTheKnightOnEntryAndTheRangersStatueStartsTheRunWithTheRanger()
    {
        PlayerSession.NewSaveFolder();
        CharacterData before = null, atKnight = null;
        Hero hubHero = null, knightHero = null;
        IEnumerable<string> Script()
        {
            foreach (var c in ToHub()) yield return c;
            before = DataManager.Instance.SelectedCharacter;
            hubHero = UnityEngine.Object.FindObjectOfType<Hero>();
            for (int i = 0; i < 16; i++) yield return "press Left Horizontal-";
            yield return "frames 2";
            atKnight = DataManager.Instance.SelectedCharacter;
            knightHero = Assert.Single(UnityEngine.Object.FindObjectsOfType<Hero>());
            // On north past the gate's west side into the Ranger's statue, then east into the gate.
            foreach (var (action, n) in new[] { ("Horizontal-", 18), ("Vertical+", 40), ("Horizontal-", 15), ("Horizontal+", 40) })
                for (int i = 0; i < n; i++) yield return "press Left " + action;
            yield return "frames 2";
            yield return "press EnterGate";
            foreach (var c in FramesUntil(() => Get<ILevelSpawner>().IsLevelStarted, 300)) yield return c;
            yield return "frames 2";
        }
        PlayerSession.Play(Script());

        var knight = Resources.Load<CharacterData>("Manifests/Characters/Knight");
        Assert.Same(knight, before);
        Assert.Same(knight, atKnight);
        Assert.Same(hubHero, knightHero);
        Assert.True(knightHero.transform.position.x < -1f, $"hero at {knightHero.transform.position}, not at the statue");

        var ranger = Resources.Load<CharacterData>("Manifests/Characters/Ranger");
        Assert.Same(ranger, DataManager.Instance.SelectedCharacter);
        Assert.True(Get<ILevelSpawner>().IsLevelStarted);
        var hero = UnityEngine.Object.FindObjectOfType<CharacterManager>();
        Assert.Same(ranger, hero.CharacterData);
        var bag = Host.FindByPath("Game/Canvas/InventoryManagementScreen/InventoryGrid").GetComponent<NORDEVEX.UI.InventoryGrid>();
        Assert.Equal(new[] { ItemID.Bow1, ItemID.PotionHealth, ItemID.Shield1 }, bag.AllInstancedItems().Select(x => x.ItemData.ItemID).OrderBy(x => x.ToString()));
        Assert.Equal(90f, hero.Health);
        Assert.Equal(10f, hero.CharacterStat.GetStatByID(PowerUpStatID.DodgeChance));     // 5 and the perk's 5
        Assert.Equal(10f, hero.CharacterStat.GetStatByID(PowerUpStatID.AttackSpeed));     // 5 for each of the two weapons
        Assert.Equal(2f, hero.CharacterStat.GetStatByID(PowerUpStatID.Armor));            // the Shield's
    }

    // The hero, put one unit inside the floor's south edge, walks three units south and dashes on: the level layout stops
    // it at the edge.
    static IEnumerable<string> SouthIntoTheEdge()
    {
        var rect = Get<ILevelLayoutProvider>().GetLevelLayoutRect();
        Get<IHeroPositionProvider>().SetTargetPosition(new Vector3(rect.x + rect.z / 2, 0, rect.y + 1));
        for (int i = 0; i < 36; i++) yield return "press Left Vertical-";
        yield return "press Skill";
        yield return "frames 30";
    }

    [Fact]
    public void EnteringTheGateStartsTheRunOnFloorZeroWithItsGeneratedMapPutsTheHubAwayAndTheFloorsEdgeStopsTheHero()
    {
        PlayerSession.NewSaveFolder();
        var output = PlayerSession.Play(IntoTheGate().Concat(FramesUntil(() => Get<ILevelSpawner>().IsLevelStarted, 300)).Append(Map).Concat(SouthIntoTheEdge()));

        Assert.Equal(MasterGameState.MainGame, Get<MasterGameStateMachine>().CurrentState);
        Assert.True(InState(StateID.Normal));
        Assert.Equal(0, Get<ILevelSpawner>().CurrentLevel);
        Assert.True(Get<ILevelSpawner>().IsLevelStarted);
        Assert.Same(Resources.Load<CharacterData>("Manifests/Characters/Knight"), DataManager.Instance.SelectedCharacter);
        Assert.False(Shown("Game/StartArea"));
        Assert.Contains(" Floor FloorTile ", MapShown(output));
        Assert.Contains(" Elevator Elevator ", MapShown(output));
        Assert.Equal(Get<ILevelLayoutProvider>().GetLevelLayoutRect().y, UnityEngine.Object.FindObjectOfType<Hero>().transform.position.z, 3);
    }

    // The creeps' distances to the hero less their hit distances: a creep walks up to its hit distance and stops there.
    // A unit on a charge or an elite's dash (the weird bird's suicide charge, the succubus's dash) runs on through the hero,
    // so its gap is not counted.
    public static IEnumerable<float> Gaps()
    {
        var em = World.DefaultGameObjectInjectionWorld.EntityManager;
        var hero = Get<IHeroPositionProvider>().TargetPosition3;
        foreach (var e in em.CreateEntityQuery(typeof(UnitMoveComponent), typeof(Translation)).ToEntityArray(Unity.Collections.Allocator.Temp))
            if (em.GetComponentData<UnitMoveComponent>(e) is { die: false, charging: false, eliteMoveSystem: false })
                yield return Unity.Mathematics.math.distance(em.GetComponentData<Translation>(e).Value.xz, hero.xz) - em.GetComponentData<UnitMoveComponent>(e).hitDistance;
    }

    static EntityManager EM => World.DefaultGameObjectInjectionWorld.EntityManager;
    static IEnumerable<Entity> All<T>() => EM.CreateEntityQuery(typeof(T)).ToEntityArray(Unity.Collections.Allocator.Temp);
    static int ProjectileID(AbilitySpawnID id) => World.DefaultGameObjectInjectionWorld.GetExistingSystem<UnitAbilitySystem>().projectileHashMap[(int)id].id;

    // Floor one's template waves spawn creeps, a skeleton mage (projectile), a weird bird (dash) and a necromancer
    // (special). The bird charges, the mage's bolt hits the hero for the mage's projectile damage, the necromancer
    // summons skeletons and its ability collection turns it to fireballs; the sword's kills give experience, a share of the
    // spawned units' that the DPS line shows as Exp. A floor has one mage, which a spike trap or the sword may kill before
    // it shoots: then the next floor is played.
    [Fact]
    public void OnAFloorTheWavesSpawnEachKindThatActsKeepsOutsideItsHitDistanceAndTheSwordsKillsAreCountedAndGiveExperience()
    {
        PlayerSession.NewSaveFolder();
        int seen = 0;
        bool charged = false, shotHit = false, summoned = false, fireball = false, hurt = false;
        float closest = float.MaxValue, expRatio = 0;
        IEnumerable<string> Script()
        {
            foreach (var c in IntoTheGate()) yield return c;
            var mage = EM.GetComponentData<UnitStatComponent>(TAGameManager.Instance.enemiesEntityDict[EnemyID.SkeletonMage]).damageProjectile;
            for (int n = 0; n < 7200 && !(Kills() > 0 && charged && shotHit && summoned && fireball && hurt); n += 30)
            {
                yield return Shown(Shop) ? "click " + Shop + "/BtnNextLevel" : "frames 30";
                seen = Math.Max(seen, EnemiesAlive());
                hurt |= CharacterManager.Instance.Health < CharacterManager.Instance.MaxHealth;   // before a heal or a level-up restores it
                closest = Gaps().Append(closest).Min();
                expRatio = Math.Max(expRatio, UnityEngine.Object.FindObjectOfType<DPSTracker>().ExpGainRatio);   // the DPS line's Exp
                foreach (var e in All<UnitStatComponent>())
                {
                    var id = EM.GetComponentData<UnitStatComponent>(e).enemyID;
                    summoned |= id == EnemyID.SkeletonSmall_1;
                    charged |= id == EnemyID.WeirdBird_1 && EM.GetComponentData<UnitMoveComponent>(e).charging
                        && EM.GetComponentData<ChargeComponent>(e).chargeBehaviour == UnitChargeBehaviour.ChargeForward;
                }
                foreach (var shot in All<EnemyProjectileComponent>().Select(e => EM.GetComponentData<EnemyProjectileComponent>(e)))
                {
                    shotHit |= shot.id == ProjectileID(AbilitySpawnID.SkeletonMage_Projectile) && shot.isCollided && shot.damage == mage;
                    fireball |= shot.id == ProjectileID(AbilitySpawnID.SkeletonNecromancer_DarkFireball_Projectile);
                }
            }
        }
        PlayerSession.Play(Script());

        Assert.True(seen > 0, "no enemy was spawned");
        Assert.True(charged, "no weird bird charged");
        Assert.True(shotHit, "no skeleton mage's bolt hit the hero");
        Assert.True(summoned, "the necromancer summoned no skeleton");
        Assert.True(fireball, "the necromancer's collection gave it no fireball");
        Assert.True(Kills() > 0, "no enemy was killed");
        Assert.True(closest > -0.05f, "a unit came " + -closest + " inside its hit distance");
        var hero = UnityEngine.Object.FindObjectOfType<CharacterManager>();
        Assert.True(hurt, "the hero took no damage");
        Assert.True(hero.Experience > 0 || hero.CharacterLevel > 1, "the kills gave no experience");
        Assert.True(expRatio > 0, "the DPS line's Exp stayed at 0%");
    }

    [Fact]
    public void ClearingTheFloorsWavesWinsItAndOpensTheShopWithItsNextFloorButton()
    {
        PlayerSession.NewSaveFolder();
        var output = PlayerSession.Play(IntoTheGate().Concat(FramesUntil(() => Shown(Shop), 6000)).Append("show " + Shop + "/BtnNextLevel"));

        Assert.True(InState(StateID.InventoryManagement));
        Assert.Equal(MasterGameState.MainGame, Get<MasterGameStateMachine>().CurrentState);
        Assert.Equal(0, Get<ILevelSpawner>().CurrentLevel);
        Assert.True(Kills() > 0);
        Assert.Equal(0, EnemiesAlive());
        Assert.Equal("BtnNextLevel\n  Label  \"Next Floor\"", PlayerSession.Shows(output).Single().TrimEnd());
    }

    [Fact]
    public void NextFloorInTheShopLoadsFloorOneWithANewMapAndSpawnsItsWaves()
    {
        PlayerSession.NewSaveFolder();
        IEnumerable<string> Script()
        {
            foreach (var c in IntoTheGate().Concat(FramesUntil(() => Shown(Shop), 6000))) yield return c;
            yield return "click " + Shop + "/BtnNextLevel";
            foreach (var c in FramesUntil(() => EnemiesAlive() > 0, 600)) yield return c;
            yield return Map;
        }
        var output = PlayerSession.Play(Script());

        Assert.Equal(1, Get<ILevelSpawner>().CurrentLevel);
        Assert.True(Get<ILevelSpawner>().IsLevelStarted);
        Assert.True(InState(StateID.Normal));
        Assert.False(Shown(Shop));
        Assert.True(EnemiesAlive() > 0);
        Assert.Contains(" Floor FloorTile ", MapShown(output));
    }

    [Fact]
    public void AGainPastSeveralLevelsLevelsUpOncePerThresholdCarriesTheRestAndPastTheTableRepeatsItsLastRow()
    {
        PlayerSession.NewSaveFolder();
        PlayerSession.Play(IntoTheGate().Concat(FramesUntil(() => Get<ILevelSpawner>().IsLevelStarted, 300)));
        var hero = UnityEngine.Object.FindObjectOfType<CharacterManager>();
        Assert.Equal(1, hero.CharacterLevel);
        Assert.Equal(0, hero.Experience);
        float health = hero.Health, maxHealth = hero.MaxHealth;

        hero.AddExperience(10 + 20 + 35 + 55 + 80 + 110 + 110 + 7);   // the table's six rows, its last row again, and 7

        Assert.Equal(8, hero.CharacterLevel);
        Assert.Equal(7, hero.Experience, 3);
        Assert.Equal(health + 7, hero.Health);
        Assert.Equal(maxHealth + 7, hero.MaxHealth);
    }

    [Fact]
    public void EnteringTheGateStartsTheHeroOnTheGeneratedFloorsElevator()
    {
        PlayerSession.NewSaveFolder();
        PlayerSession.Play(IntoTheGate().Concat(FramesUntil(() => Get<ILevelSpawner>().IsLevelStarted, 300)).Append("frames 2"));

        var elevator = Get<IStageController>().ElevatorController.transform.position;
        var hero = UnityEngine.Object.FindObjectOfType<Hero>().transform.position;
        Assert.True(Vector3.Distance(hero, elevator) < 0.01f, $"hero at {hero}, the floor's elevator at {elevator}");
    }
    static Entity[] Breakables(bool chests)
    {
        var em = World.DefaultGameObjectInjectionWorld.EntityManager;
        return em.CreateEntityQuery(typeof(BreakablePropComponent)).ToEntityArray(Unity.Collections.Allocator.Temp).ToArray()
            .Where(e => !em.HasComponent<Prefab>(e) && em.GetComponentData<BreakablePropComponent>(e).isChest == chests).ToArray();
    }

    // The hero is put beside a breakable and its sword swings at it (chests and props are targets) until it breaks;
    // 60 frames later the loot's coins have flown to the hero. A floor's gold comes only from pickups (3 to 6 coins of
    // 1 a break; another breakable hit nearby may add its own).
    static IEnumerable<string> BreakBesideTheHero(Entity prop, Action<bool, int> done)
    {
        var em = World.DefaultGameObjectInjectionWorld.EntityManager;
        var at = em.GetComponentData<Unity.Transforms.Translation>(prop).Value;
        var gold = UnityEngine.Object.FindObjectOfType<CharacterManager>().Gold;
        Get<IHeroPositionProvider>().SetTargetPosition(new Vector3(at.x + 1, 0, at.z));
        for (int n = 0; n < 240 && em.Exists(prop) && !em.GetComponentData<BreakablePropComponent>(prop).isBroken; n += 10) yield return "frames 10";
        // Broken by the sword, not by the floor's end (which breaks what is left and draws the pickups in).
        var broken = em.Exists(prop) && em.GetComponentData<BreakablePropComponent>(prop).isBroken && !Get<IGameStateProvider>().IsEndOfLevelState;
        yield return "frames 60";
        done(broken, UnityEngine.Object.FindObjectOfType<CharacterManager>().Gold - gold);
    }

    // A chest falls from above onto the floor during the floor's chest window and opens into the drop rules' gold.
    [Fact]
    public void AChestFallsOntoTheFloorAndTheHerosSwordOpensItIntoGoldThatThePickupGives()
    {
        PlayerSession.NewSaveFolder();
        Entity chest = Entity.Null;
        float landed = 0;
        bool opened = false;
        int gold = 0;
        IEnumerable<string> Script()
        {
            foreach (var c in IntoTheGate().Concat(FramesUntil(() => Breakables(true).Length > 0, 1200))) yield return c;
            chest = Breakables(true).FirstOrDefault();
            if (chest == Entity.Null) yield break;
            yield return "frames 70";
            landed = World.DefaultGameObjectInjectionWorld.EntityManager.GetComponentData<Unity.Transforms.Translation>(chest).Value.y;
            foreach (var c in BreakBesideTheHero(chest, (b, g) => (opened, gold) = (b, g))) yield return c;
        }
        PlayerSession.Play(Script());

        Assert.NotEqual(Entity.Null, chest);
        Assert.InRange(landed, 0f, 1f);
        Assert.True(opened, "the chest was not opened");
        Assert.True(gold >= 3, $"the hero picked up {gold} gold");
    }

    // The floor places breakable props (Map/SpawnPropData); one the hero breaks drops gold that is picked up.
    [Fact]
    public void AFloorsBreakablePropsBreakUnderTheSwordAndDropGoldThatIsPickedUp()
    {
        PlayerSession.NewSaveFolder();
        int placed = 0, gold = 0;
        bool broken = false;
        IEnumerable<string> Script()
        {
            foreach (var c in IntoTheGate().Concat(FramesUntil(() => Get<ILevelSpawner>().IsLevelStarted, 300))) yield return c;
            placed = Breakables(false).Length;
            if (placed == 0) yield break;
            foreach (var c in BreakBesideTheHero(Breakables(false)[0], (b, g) => (broken, gold) = (b, g))) yield return c;
        }
        PlayerSession.Play(Script());

        Assert.InRange(placed, 1, 7);
        Assert.True(broken, "the prop was not broken");
        Assert.True(gold >= 3, $"the hero picked up {gold} gold");
    }
}
