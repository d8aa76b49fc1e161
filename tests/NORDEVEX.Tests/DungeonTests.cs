/*
 * Tests for the floor generators. V2 floors are built from fixed seeds through the generator
 * prefab and checked cell by cell for where floor, wall, elevator and trap props land, how theme
 * rolls follow set rules, how the map data manifest picks each level's map type, rules and traps,
 * and how side rooms fill their strips. The V1 test instead announces the ECS world to a
 * MapGenerator whose services come from a test scope of fakes, then reads the placed pieces back
 * from their transforms. Build reseeds Unity's Random before every floor, which is what makes
 * layouts from equal seeds comparable through Layout.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NORDEVEX;
using NORDEVEX.DungeonGenerator;
using UnityEngine;
using VContainer;
using Xunit;
using PropData = NORDEVEX.DungeonGenerator.PropData;
using Random = UnityEngine.Random;

public class DungeonTests
{
    // The generator as the scene holds it (Resources/Map/MapGeneratorV2). It sits under an inactive parent, so its Awake,
    // which waits for the game's ECS world and services, does not run: building a floor needs neither.
    static MapGeneratorV2 Generator()
    {
        Host.Reset();
        var holder = new GameObject("Map Holder");
        // The holder is made inactive before the prefab is instantiated under it, so the generator
        // is inactive in hierarchy from the start and Unity never calls its Awake.
        holder.SetActive(false);
        return Object.Instantiate(Resources.Load<GameObject>("Map/MapGeneratorV2"), holder.transform).GetComponent<MapGeneratorV2>();
    }

    // A 10 x 10 floor of 4-unit tiles at level 3, as LevelManager.LoadMap asks for it.
    static MainRoomFinalizeData Build(MapGeneratorV2 gen, int seed, ThemeType theme = ThemeType.Default, List<SetRule> setRule = null, TrapConfig traps = null)
    {
        // Seeding right before StartSpawnMap is what lets the first test expect two Build(gen, 7)
        // calls to give the same Layout string.
        Random.InitState(seed);
        // A null set-rule list becomes an empty one and null traps become the TrapConfig resource,
        // so callers pass only what they vary; 10, 10, 3, 4 are width, length, level and tile size
        // in that order.
        gen.StartSpawnMap(theme, setRule ?? new List<SetRule>(), traps ?? Resources.Load<TrapConfig>("Map/TrapConfig"), 10, 10, 3, 4);
        return gen.FinalizeData;
    }

    /// <summary>
    /// Props placed on the cell plus those reaching over it from another cell; a height with no
    /// entry gives an empty list instead of failing, so Any and Contains work on every cell. The
    /// tests read floor-level props at height 0 and walls at height 1.
    /// </summary>
    static List<PropData> At(FinalizeData f, int x, int y, int height)
    {
        f.GetCellInRoomData(x, y, out var cell);
        return cell.PropDataByHeight.TryGetValue(height, out var h) ? h.propData.Concat(h.propDataAtOtherCell).ToList() : new List<PropData>();
    }

    /// <summary>
    /// Enumerates x-major (x outer, y inner), so Layout lists cells in the same order for any two
    /// floors of equal size.
    /// </summary>
    static IEnumerable<Vector2Int> Cells(FinalizeData f) =>
        Enumerable.Range(0, f.WidthRoom).SelectMany(x => Enumerable.Range(0, f.LenghtRoom).Select(y => new Vector2Int(x, y)));

    /// <summary>
    /// One ';'-separated entry per cell, each the comma-joined names of its height-0 then height-1
    /// props; two layouts match only if every cell holds the same names in the same order.
    /// </summary>
    static string Layout(FinalizeData f) => string.Join(";", Cells(f).Select(c => string.Join(",", At(f, c.x, c.y, 0).Concat(At(f, c.x, c.y, 1)).Select(p => p.name))));

    [Fact]
    public void V2FloorFromASeedHoldsFloorWallsElevatorAndTrapsWhereTheRulesPutThem()
    {
        var gen = Generator();
        Random.InitState(7);
        gen.RollAllTheme(new List<SetRule>());
        // Build reseeds with 7 after the theme roll, so the floor itself does not depend on how
        // many numbers the roll drew.
        var f = Build(gen, 7);

        foreach (var c in Cells(f))
        {
            Assert.Contains(At(f, c.x, c.y, 0), p => p.propID == PropID.Floor);
            // Equal rather than True: a wall off the x == 0 column or y == 0 row fails just as a
            // missing one does, so (0, 5) must hold a wall and (3, 5) must not.
            Assert.Equal(c.x == 0 || c.y == 0, At(f, c.x, c.y, 1).Any(p => p.propID == PropID.Wall));
        }
        var elevator = Cells(f).Where(c => At(f, c.x, c.y, 0).Any(p => p.propID == PropID.Elevator)).ToList();
        // Four cells, a 2 x 2 block, whose lowest x is 4 or 5 and lowest y is 2.
        Assert.Equal(4, elevator.Count);
        Assert.InRange(elevator.Min(c => c.x), 4, 5);
        Assert.Equal(2, elevator.Min(c => c.y));
        // Each elevator cell moved by (3, 3) must be in CellFloorObstacle; cell (4, 2), for
        // example, needs (7, 5).
        Assert.All(elevator, c => Assert.Contains(c + new Vector2Int(3, 3), f.CellFloorObstacle));
        var traps = Cells(f).Where(c => At(f, c.x, c.y, 0).Any(p => p.IsTrap)).ToList();
        Assert.InRange(traps.Count, 1, 4);
        // On a 0..9 grid this keeps traps off the outer ring and off every elevator cell.
        Assert.All(traps, c => { Assert.InRange(c.x, 1, 8); Assert.InRange(c.y, 1, 8); Assert.DoesNotContain(c, elevator); });
        // The true argument includes inactive children, which every child here is, since the
        // holder is inactive.
        Assert.Contains(gen.GetComponentsInChildren<Transform>(true), t => t.name.StartsWith("Cell(") && t.name.Contains("Elevator"));

        var again = Layout(f);
        // RollAllTheme is not called again, so seeds 8 and 7 both build with the themes rolled
        // earlier for seed 7.
        Assert.NotEqual(again, Layout(Build(gen, 8)));
        Assert.Equal(again, Layout(Build(gen, 7)));
    }

    [Fact]
    public void ThemeRollFollowsTheGivenSetRuleOrTheThemesOwnSetRules()
    {
        var gen = Generator();
        var wood = new SetRule
        {
            chance = 1, wallRuleData = new(), wallDepthRuleData = new(), floorObstacleRuleData = new(), decorRuleData = new(),
            randomSpawnPropData = new(), environmentEffectData = new(), colorRuleData = new(),
            floorRuleData = new() { new ThemeRuleTypeData { themeRuleType = ThemeRuleType.Wood } },
            trapRuleData = new() { new ThemeRuleTypeData { themeRuleType = ThemeRuleType.Wood } },
        };
        // A single Library set rule with chance 1 and Wood floor and trap rules must turn the
        // floor into a library wood map.
        var f = Build(gen, 1, ThemeType.Library, new List<SetRule> { wood });
        Assert.True(gen.IsLibraryWoodMap);
        Assert.False(gen.IsDefaultMap);
        Assert.Equal(3, f.MainRoomFinalizeThemeGraph.Count);

        var seen = new HashSet<bool>();
        for (int seed = 1; seed <= 20; seed++)
        {
            Random.InitState(seed);
            // With no rules given, the Library theme kept from the Build above uses its own set
            // rules: each seed yields exactly one of wood or brick, and across seeds 1 to 20 both
            // occur, leaving both true and false in seen.
            gen.RollAllTheme(new List<SetRule>());
            Assert.True(gen.IsLibraryWoodMap ^ gen.IsLibraryBrickMap);
            seen.Add(gen.IsLibraryWoodMap);
        }
        Assert.Equal(2, seen.Count);
    }

    [Fact]
    public void ManifestChoosesEachLevelsMapTypeThemeRulesAndTraps()
    {
        var gen = Generator();
        var manifest = Resources.Load<MapDataManifest>("Map/MapDataManifest");
        var run = manifest.RollDataMapAllRun(DifficultyID.Tier3);
        // The run's per-level list is a different object from the manifest's own, so rolling a run
        // leaves the asset's data in place.
        Assert.NotSame(manifest.mapConfigByDifficult[0].mapConfigByLevelSet[0].mapConfigByLevelData, run[0].mapConfigByLevelData);

        // Level 1 is a V1 map with one MayWall floor rule and no trap config.
        manifest.GetMapTypeByLevel(run, 1, out var type1, out _, out var rules1, out var traps1);
        Assert.Equal(MapType.MapV1, type1);
        Assert.Equal(ThemeRuleType.MayWall, Assert.Single(Assert.Single(rules1).floorRuleData).themeRuleType);
        Assert.Null(traps1);

        // Level 5 is a V2 map on the Default theme with the TrapConfig resource, a Default floor
        // rule and a MayWall wall-depth rule.
        manifest.GetMapTypeByLevel(run, 5, out var type5, out var theme5, out var rules5, out var traps5);
        Assert.Equal(MapType.MapV2, type5);
        Assert.Equal(ThemeType.Default, theme5);
        Assert.Same(Resources.Load<TrapConfig>("Map/TrapConfig"), traps5);
        Assert.Equal(ThemeRuleType.Default, Assert.Single(Assert.Single(rules5).floorRuleData).themeRuleType);
        Assert.Equal(ThemeRuleType.MayWall, Assert.Single(rules5[0].wallDepthRuleData).themeRuleType);

        // Building with level 5's own choices must give a default map that holds at least one
        // trap.
        var f = Build(gen, 2, theme5, rules5, traps5);
        Assert.True(gen.IsDefaultMap);
        Assert.Contains(Cells(f), c => At(f, c.x, c.y, 0).Any(p => p.IsTrap));
    }

    [Fact]
    public void SideRoomsFillTheStripsAlongTheListedSides()
    {
        var gen = Generator();
        Random.InitState(3);
        gen.RollAllTheme(new List<SetRule>());
        var f = Build(gen, 3);

        // Only Up and Left side rooms exist, Up listed first.
        Assert.Equal(new[] { Side.Up, Side.Left }, f.RoomSideData.Select(r => r.side).Distinct());
        // Up side rooms together are 16 wide (10 + 2 * 3) and Left ones 12 (10 + 2); each is 2
        // long and floored on every cell.
        Assert.Equal(10 + 2 * 3, f.RoomSideData.Where(r => r.side == Side.Up).Sum(r => r.finalizeData.WidthRoom));
        Assert.Equal(10 + 2, f.RoomSideData.Where(r => r.side == Side.Left).Sum(r => r.finalizeData.WidthRoom));
        Assert.All(f.RoomSideData, r =>
        {
            var side = Assert.IsType<SideRoomFinalizeData>(r.finalizeData);
            Assert.Equal("SideRoomFloorTheme", side.RoomSideThemeGraph.name);
            Assert.Equal(2, side.LenghtRoom);
            Assert.All(Cells(side), c => Assert.Contains(At(side, c.x, c.y, 0), p => p.propID == PropID.Floor));
        });
    }

    // A V1 floor as LevelManager.LoadMap builds it for a MapV1 level: the generator (Resources/Map/V1/MapGenerator) waits in Awake
    // for the game's ECS world (TAGameManager's container, not built here) and initializes when it is announced, then GenerateMap(levelData, mapTransform) lays out Map/V1/Level1: a 40 x 32 room
    // of 4-unit tiles (10 x 8), two-high walls on the Up and Left sides with one door, a floor fill and a 2 x 2 elevator.
    [Fact]
    public void V1MapFromALevelDataLaysFloorWallsDoorAndElevatorOnItsTileGrid()
    {
        Host.Reset();
        var stage = Fake<IStageController>.Make();
        var game = new GameObject("Game");
        game.SetActive(false);
        TAGameManager.Instance = game.AddComponent<TAGameManager>();
        // The private _worldContainer is set by reflection because the Game object stays inactive,
        // so TAGameManager's own setup never runs.
        typeof(TAGameManager).GetField("_worldContainer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(TAGameManager.Instance, new WorldContainer(null, null, null));
        new GameObject("AutoSpawnManager").AddComponent<AutoSpawnManager>();
        var gen = Object.Instantiate(Resources.Load<GameObject>("Map/V1/MapGenerator")).GetComponent<MapGenerator>();
        // Every ConvertEntity call returns this single entity, created in the default world with
        // Translation, Rotation and LocalToWorld.
        TestLifetimeScope.Start(gen, stage.Object, Fake<ISpawnPropManager>.Make().Object,
            Fake<IEntityPropProvider>.Make().With("ConvertEntity", Unity.Entities.World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntity(typeof(Unity.Transforms.Translation), typeof(Unity.Transforms.Rotation), typeof(Unity.Transforms.LocalToWorld))).Object,
            Fake<IChestSpawner>.Make().Object, Fake<ILightEffectManager>.Make().Object, Fake<ILevelSpawner>.Make().Object);
        // Raising the event by hand is what makes the generator initialize; Initialized confirms
        // it before any map is asked for.
        TAGameManager.Instance.eventEcsWorldCreated();
        Assert.True(gen.Initialized);

        var mapTransform = new GameObject("Map Transform").transform;
        CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>().GenerateMap(Resources.Load<LevelData>("Map/V1/Level1"), mapTransform);
        // Cleared once the map exists, so no TAGameManager instance is left for later tests.
        TAGameManager.Instance = null;

        var main = gen.MainMapObject.transform;
        Assert.Equal("Main Stone, Size: (10, 8)", main.name);
        Assert.Equal(new Vector3(8, 0, 4), main.position);
        // Each piece object is named "(i,j,k) PieceID Prefab position" and stands at (i, k, j) tiles from the room's corner.
        List<Transform> Objects(string prefab) => main.GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("(") && t.name.Split(' ')[2] == prefab).ToList();
        // localPosition / 4 gives tiles in Unity's (x, height, z) order; swapping y and z yields
        // (i, j, k) with k the height, e.g. (16, 4, 8) becomes (4, 2) on the grid at height 1.
        List<Vector3Int> Placed(string prefab) => Objects(prefab).Select(t => Vector3Int.RoundToInt(t.localPosition / 4)).Select(c => new Vector3Int(c.x, c.z, c.y)).ToList();
        // Key x * 100 + y * 10 + z is unique here because y stays below 8 and z below 2.
        static IOrderedEnumerable<Vector3Int> Sorted(IEnumerable<Vector3Int> cells) => cells.OrderBy(c => c.x * 100 + c.y * 10 + c.z);

        var elevator = Assert.Single(Placed("Elevator"));
        Assert.InRange(elevator.x, 4, 5);
        Assert.Equal(new Vector3Int(elevator.x, 2, 0), elevator);
        // The stage fake stored the elevator object when ElevatorController was set through its
        // setter.
        Assert.Same(Objects("Elevator")[0].gameObject, stage.Values["ElevatorController"]);
        var under = Enumerable.Range(0, 2).SelectMany(x => Enumerable.Range(0, 2).Select(y => elevator + new Vector3Int(x, y, 0)));
        // Equal on sorted lists: all tiles, cracked tiles, spike traps and the four cells under
        // the elevator must cover each of the 80 cells exactly once, so a duplicate fails too.
        Assert.Equal(Sorted(Enumerable.Range(0, 10).SelectMany(i => Enumerable.Range(0, 8).Select(j => new Vector3Int(i, j, 0)))),
            Sorted(Placed("FloorTile").Concat(Placed("FloorTileCracked")).Concat(Placed("SpikeTrap")).Concat(under)));

        var door = Assert.Single(Placed("Door"));
        Assert.True(door.z == 0 && (door.x == 0 && door.y is >= 2 and <= 6 || door.y == 0 && door.x is >= 2 and <= 8));
        var walls = Placed("Wall");
        // Column i = 0 for j 0..7 and row j = 0 for i 1..10, each at heights 0 and 1: 18 cells, 36
        // wall slots.
        var edge = Enumerable.Range(0, 8).Select(j => new Vector3Int(0, j, 0)).Concat(Enumerable.Range(1, 10).Select(i => new Vector3Int(i, 0, 0)))
            .SelectMany(c => new[] { c, c + new Vector3Int(0, 0, 1) });
        // The door takes only its own height-0 slot; the wall above it stays.
        Assert.Equal(Sorted(edge.Where(c => c != door)), Sorted(walls));

        var floorCollider = main.Find("Floor Collider");
        Assert.Equal(new Vector3(40, 1, 32), floorCollider.localScale);
        // 28 = 8 + 40 / 2 and 20 = 4 + 32 / 2: the collider is centred on the room that starts at
        // (8, 0, 4).
        Assert.Equal(new Vector3(28, -0.5f, 20), floorCollider.position);   // a unit high, its top the floor
        Assert.Equal(4, main.GetComponentsInChildren<Transform>().Count(t => t.name.EndsWith("Side Collider")));
    }
}
