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
    public void AFloorsSpikeTrapsAreSetUpSunkAndOneRisesWhenTheHeroStandsNearIt()
    {
        PlayerSession.NewSaveFolder();
        var em = World.DefaultGameObjectInjectionWorld.EntityManager;
        Entity[] traps = null;
        float before = 0;
        IEnumerable<string> Script()
        {
            yield return "frames 10";
            yield return "click Game/MainMenuRoot/MenuCanvas/MainMenuScreen/Buttons/Start";
            yield return "frames 60";
            for (int i = 0; i < 16; i++) yield return "press Left Vertical+";
            yield return "frames 2";
            yield return "press EnterGate";
            for (int n = 0; n < 300 && !CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>().IsLevelStarted; n += 30) yield return "frames 30";
            em = World.DefaultGameObjectInjectionWorld.EntityManager;
            traps = em.CreateEntityQuery(typeof(TrapComponent)).ToEntityArray(Allocator.Temp).ToArray();
            if (traps.Length == 0) yield break;
            before = em.GetComponentData<Translation>(traps[0]).Value.y;
            // Range is measured flat from the trap's +2,+2 point.
            var spot = em.GetComponentData<Translation>(traps[0]).Value + new float3(2, 0, 2);
            CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>().SetTargetPosition(new Vector3(spot.x, 0, spot.z));
            yield return "frames 30";
        }
        PlayerSession.Play(Script());

        Assert.NotEmpty(traps);
        Assert.All(traps, t => Assert.Equal(TrapID.Spikes, em.GetComponentData<TrapComponent>(t).trapID));
        Assert.Equal(-1f, before, 3);
        Assert.Equal(TrapState.Move, em.GetComponentData<TrapComponent>(traps[0]).currentState);
        Assert.Equal(0f, em.GetComponentData<Translation>(traps[0]).Value.y, 3);
        var far = traps.OrderBy(t => math.distance(em.GetComponentData<Translation>(t).Value, em.GetComponentData<Translation>(traps[0]).Value)).Last();
        Assert.Equal(-1f, em.GetComponentData<Translation>(far).Value.y, 3);
    }

    [Fact]
    public void AV2FloorsTrapTilesBecomeTrapEntitiesThatTheTrapManagerSetsUpSunk()
    {
        PlayerSession.NewSaveFolder();
        var em = World.DefaultGameObjectInjectionWorld.EntityManager;
        Entity[] traps = null;
        int tiles = 0;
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
            for (int x = 0; x < f.WidthRoom; x++)
                for (int y = 0; y < f.LenghtRoom; y++)
                    if (f.GetCellInRoomData(x, y, out var cell) && cell.PropDataByHeight.TryGetValue(0, out var h)) tiles += h.propData.Count(p => p.IsTrap);
            em = World.DefaultGameObjectInjectionWorld.EntityManager;
            traps = em.CreateEntityQuery(typeof(TrapComponent)).ToEntityArray(Allocator.Temp).ToArray();
        }
        PlayerSession.Play(Script());

        Assert.True(CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>().UseMapGeneratorV2);
        Assert.InRange(tiles, 1, 4);
        Assert.Equal(tiles, traps.Length);
        Assert.All(traps, t => Assert.Equal(-1f, em.GetComponentData<Translation>(t).Value.y, 3));
    }
}
