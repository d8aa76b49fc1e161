/*
 * Covers traps at two levels: the manifest's per-level trap count, and whole play sessions driven
 * by PlayerSession.Play. In those sessions a script of frame waits, clicks and key presses takes
 * the hero from the main menu onto a floor. The script iterator also does the reading between
 * steps, storing what it finds in captured locals that the asserts check after Play returns.
 */
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using VContainer;
using UnityEngine;
using Xunit;

public class TrapTests
{
    [Fact]
    public void TrapCountRollsEveryValueOfItsLevelRangeAndUnlistedLevelsUseTheLastRange()
    {
        // Level 1 rolls 2 to 4 inclusive, so 300 rolls must hit all three values and nothing else.
        // Level 9 is above every listed row and uses the last one, which gives 7.
        var manifest = ScriptableObject.CreateInstance<TrapDataManifest>();
        manifest.trapCountRange = new List<TrapDataManifest.TrapCountRange>
        {
            new() { level = 1, trapMin = 2, trapMax = 4 },
            new() { level = 2, trapMin = 7, trapMax = 7 },
        };

        var rolls = Enumerable.Range(0, 300).Select(_ => manifest.GetTrapCount(1)).ToHashSet();

        Assert.Equal(new HashSet<int> { 2, 3, 4 }, rolls);
        Assert.Equal(7, manifest.GetTrapCount(9));
    }

    [Fact]
    public void AHeroStandingOnAFloorsSpikeTrapIsHurtWhenItRises()
    {
        PlayerSession.NewSaveFolder();
        var em = World.DefaultGameObjectInjectionWorld.EntityManager;
        Entity trap = Entity.Null;
        float before = 0, after = 0, expected = 0;
        IEnumerable<string> Script()
        {
            yield return "frames 10";
            yield return "click Game/MainMenuRoot/MenuCanvas/MainMenuScreen/Buttons/Start";
            yield return "frames 60";
            for (int i = 0; i < 16; i++) yield return "press Left Vertical+";
            yield return "frames 2";
            yield return "press EnterGate";
            // Waits in 30-frame steps, at most ten times, until the resolved spawner reports
            // IsLevelStarted. The condition is checked again before each yield.
            for (int n = 0; n < 300 && !CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>().IsLevelStarted; n += 30) yield return "frames 30";
            // Read again after the floor loads, so the trap query and the later component reads
            // use the current world.
            em = World.DefaultGameObjectInjectionWorld.EntityManager;
            var traps = em.CreateEntityQuery(typeof(TrapComponent)).ToEntityArray(Allocator.Temp).ToArray();
            // If the floor has no trap, the script ends here and trap stays Entity.Null, which
            // fails the first assert.
            if (traps.Length == 0) yield break;
            trap = traps[0];
            var hero = UnityEngine.Object.FindObjectOfType<CharacterManager>();
            before = hero.Health;
            var trapManager = CoreLifetimeScope.SharedContainer.Resolve<ITrapManager>();
            // Damage for Spike4, the ID the asserts require of the first trap found.
            expected = trapManager.GetDamageHero(trapManager.GetTrapData(TrapID.Spike4));
            // The hitbox stands on the tile's centre, +2,+2 from the trap's corner.
            var spot = em.GetComponentData<Translation>(trap).Value + new float3(2, 0, 2);
            CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>().SetTargetPosition(new Vector3(spot.x, 0, spot.z));
            // A spike rises every cooldown + actionTime (about 3.2 s) and its hitbox lasts 0.5 s.
            for (int n = 0; n < 360 && hero.Health == before; n += 5) yield return "frames 5";
            after = hero.Health;
        }
        PlayerSession.Play(Script());

        Assert.NotEqual(Entity.Null, trap);
        Assert.Equal(TrapID.Spike4, em.GetComponentData<TrapComponent>(trap).trapID);
        Assert.True(expected > 0);
        Assert.Equal(before - expected, after, 3);
    }

    [Fact]
    public void AV2FloorsTrapTilesBecomeTrapEntitiesSetUpSunkAndItsCornersHoldDecor()
    {
        PlayerSession.NewSaveFolder();
        var em = World.DefaultGameObjectInjectionWorld.EntityManager;
        Entity[] traps = null;
        int tiles = 0, decorCells = 0, decorObjects = 0;
        IEnumerable<string> Script()
        {
            yield return "frames 10";
            yield return "click Game/MainMenuRoot/MenuCanvas/MainMenuScreen/Buttons/Start";
            yield return "frames 60";
            for (int i = 0; i < 16; i++) yield return "press Left Vertical+";
            yield return "frames 2";
            yield return "press EnterGate";
            var levels = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            for (int n = 0; n < 300 && !levels.IsLevelStarted; n += 30) yield return "frames 30";
            // Floor 3 (level 2) is a V2 floor: cleared as the shop does and loaded as Next Floor does.
            levels.ClearLevel();
            levels.LoadLevel(2);
            yield return "frames 2";
            var f = CoreLifetimeScope.SharedContainer.Resolve<NORDEVEX.DungeonGenerator.IMapGeneratorV2>().FinalizeData;
            // Trap props at height 0 are counted over room cells, and Decor entries at height 0
            // over the whole map. The asserts compare these with the trap entities and with scene
            // transforms whose names contain " - Statue - ".
            for (int x = 0; x < f.WidthRoom; x++)
                for (int y = 0; y < f.LenghtRoom; y++)
                    if (f.GetCellInRoomData(x, y, out var cell) && cell.PropDataByHeight.TryGetValue(0, out var h)) tiles += h.propData.Count(p => p.IsTrap);
            for (int x = 0; x < f.WidthMap; x++)
                for (int y = 0; y < f.LenghtMap; y++)
                    if (f.GetCellData(x, y, out var cell) && cell.PropDataByHeight.TryGetValue(0, out var h)) decorCells += h.decorData.Count(d => d.propID == NORDEVEX.DungeonGenerator.PropID.Decor);
            decorObjects = UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name.Contains(" - Statue - "));
            em = World.DefaultGameObjectInjectionWorld.EntityManager;
            traps = em.CreateEntityQuery(typeof(TrapComponent)).ToEntityArray(Allocator.Temp).ToArray();
        }
        PlayerSession.Play(Script());

        // The spawner must report V2 generation, so the cell counts above come from the V2 data.
        Assert.True(CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>().UseMapGeneratorV2);
        Assert.InRange(tiles, 1, 4);
        Assert.Equal(tiles, traps.Length);
        // Every trap entity rests at y = -1, the sunk set-up height.
        Assert.All(traps, t => Assert.Equal(-1f, em.GetComponentData<Translation>(t).Value.y, 3));
        Assert.InRange(decorCells, 1, 4);
        Assert.Equal(decorCells, decorObjects);
    }
}
