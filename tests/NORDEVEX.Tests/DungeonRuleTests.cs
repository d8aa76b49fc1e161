/*
 * Checks that placement rules loaded from Resources put props on their expected cells of a main
 * room: the elevator and traps across seeds 1 to 20, then floor pillars and traps around an
 * obstacle cell. Room builds the room data that every rule takes by ref.
 */
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using NORDEVEX.DungeonGenerator;
using NORDEVEX.DungeonGenerator.GeneratorNode;
using UnityEngine;
using Xunit;
using PropData = NORDEVEX.DungeonGenerator.PropData;
using Random = UnityEngine.Random;

public class DungeonRuleTests
{
    static FinalizeData Room(int width, int lenght) => new MainRoomFinalizeData(
        new InitializeData { isMainRoom = true, widthRoom = width, lenghtRoom = lenght, additionSize = 3, tileSize = 4 }, new List<NumberTrapData>(), 0);

    [Fact]
    public void PlacementRulesPutTheElevatorAndTrapsOnTheirGrids()
    {
        Host.Reset();
        var elevator = Resources.Load<ElevatorTransformRule>("Map/Rules/ElevatorTransformRule");
        var trap = Resources.Load<TrapRule>("Map/Rules/TrapRule");
        for (int seed = 1; seed <= 20; seed++)
        {
            // Seeding UnityEngine.Random with each of 20 values repeats the same checks over 20
            // different random draws.
            Random.InitState(seed);
            var room = Room(12, 10);
            elevator.GetTransformRule(new PropData(), ref room, URandom.CreateSeeded(), out var e);
            var at = Assert.Single(e).position;
            // In a room 12 wide, x stays at 6 or 7 and y at 2; a room only 6 long moves y to 1.
            Assert.InRange(at.x, 6, 7);
            Assert.Equal(2, at.y);
            var shortRoom = Room(12, 6);
            elevator.GetTransformRule(new PropData(), ref shortRoom, URandom.CreateSeeded(), out e);
            Assert.Equal(1, Assert.Single(e).position.y);

            trap.GetTransformRule(new PropData { size = new Vector3Int(2, 1, 1), randomNumber = new Vector2Int(3, 4) }, ref room, URandom.CreateSeeded(), out var t);
            // randomNumber (3, 4) must give exactly 3 traps on distinct cells, each with an even x
            // from 2 to 8 and an even y from 2 to 6 of the 12 × 10 room.
            Assert.Equal(3, t.Select(p => p.position).Distinct().Count());
            Assert.All(t, p => { Assert.Contains(p.position.x, new[] { 2, 4, 6, 8 }); Assert.Contains(p.position.y, new[] { 2, 4, 6 }); });
        }
    }

    [Fact]
    public void ObstaclesKeepPillarsAndTrapsAway()
    {
        Host.Reset();
        // The obstacle is set at (5,5) shifted by (3,3), the same 3 as additionSize; the
        // assertions below check cell (5,5) in the rules' positions.
        var room = Room(10, 10);
        ((MainRoomFinalizeData)room).SetCellObstacle(new Vector2Int(5, 5) + new Vector2Int(3, 3));

        Resources.Load<FloorObstacleRandomRule>("Map/Rules/FloorObstacleRandomRule").GetTransformRule(
            new PropData { randomNumber = new Vector2Int(40, 41) }, ref room, URandom.CreateSeeded(), out var pillars);
        // 27 = 6 × 6 − 9: pillars fill x and y from 2 to 7 except the 3 × 3 block around (5,5),
        // even though about 40 are asked for.
        Assert.Equal(6 * 6 - 9, pillars.Count);
        Assert.All(pillars, p => Assert.True(p.position.x is >= 2 and <= 7 && p.position.y is >= 2 and <= 7
            && (System.Math.Abs(p.position.x - 5) > 1 || System.Math.Abs(p.position.y - 5) > 1)));

        Resources.Load<TrapRule>("Map/Rules/TrapRule").GetTransformRule(
            new PropData { size = new Vector3Int(1, 1, 1), randomNumber = new Vector2Int(100, 101) }, ref room, URandom.CreateSeeded(), out var traps);
        // 63 = 8 × 8 − 1 traps, with (5,5) never among them; the 27 pillars placed above do not
        // lower this count.
        Assert.Equal(8 * 8 - 1, traps.Count);
        Assert.DoesNotContain(traps, p => p.position == new Vector3Int(5, 5, 0));
    }
}
