/*
 * Exercises the collector's achievement conditions: each test boots a save, the DataManager and a
 * CollectorManager component, feeds it CollectorEvents, and checks item unlocks, the material1
 * paid as rewards and which conditions stay open; the first test boots again on the same save to
 * check that progress is read back.
 */
using System.Collections.Generic;
using System.Linq;
using MoreMountains.Tools;
using NORDEVEX;
using NORDEVEX.Collector;
using UnityEngine;
using Xunit;

public class CollectorTests
{
    static InventoryItemData Ring => Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest").GetItem(ItemID.Ring_1);
    static CollectorEvent Kills(int count) => new CollectorEvent { eventType = CollectorEventType.KillEnemy, value = count };

    // A fresh save and the managers the collector pays rewards through, then the collector as the scene wakes it.
    static CollectorManager Boot(bool freshSave = true)
    {
        Host.Reset();
        if (freshSave) FlowScope.NewSaveFolder();
        FlowScope.BootDataManager();
        return new GameObject("CollectorManager").AddComponent<CollectorManager>();
    }

    [Fact]
    public void KillEventsUnlockTheRingAtTheirTotalPayTheFloorRewardAndTheUnlockIsSavedForTheNextStart()
    {
        var collector = Boot();
        var shown = new List<string>();
        collector.OnShowCompletedAchievement += data => shown.Add(data.condition.name);
        Assert.False(collector.IsItemUnlocked(Ring, out _));

        // 12 kills pass the 10-per-floor goal but not the 20-kill total, so only the floor reward
        // of 5 material1 is paid and the ring stays locked.
        collector.ProcessEvent(Kills(12));
        Assert.False(collector.IsItemUnlocked(Ring, out _));
        Assert.Equal(5, DataManager.Instance.GlobalGameData.material1);
        collector.ProcessEvent(Kills(8));
        // 8 more make 20 kills, which meets Kill20 and unlocks the ring, with isReward coming back
        // true.
        Assert.True(collector.IsItemUnlocked(Ring, out var isReward));
        Assert.True(isReward);
        Assert.Equal(new[] { "Kill10InFloor", "Kill20" }, shown);

        // Booting again without a fresh save must read back the unlock and the 5 material1 without
        // paying them twice, and must list ReachFloor4 only once among the locked conditions.
        collector = Boot(freshSave: false);
        Assert.True(collector.IsItemUnlocked(Ring, out _));
        Assert.Equal(5, DataManager.Instance.GlobalGameData.material1);
        Assert.Single(collector.LockedConditions.Where(c => c is ConditionData d && d.condition.name == "ReachFloor4"));
    }

    [Fact]
    public void FloorProgressRestartsOnEachFloorAndAConditionWaitsForItsPrerequisite()
    {
        var collector = Boot();
        // 6 kills, a new floor, then 6 more: 12 in all, but no single floor reaches 10, so nothing
        // is paid until 4 more bring this floor to 10 and pay 5.
        collector.ProcessEvent(Kills(6));
        MMGameEvent.Trigger("NextFloor");
        collector.ProcessEvent(Kills(6));
        Assert.Equal(0, DataManager.Instance.GlobalGameData.material1);
        collector.ProcessEvent(Kills(4));
        Assert.Equal(5, DataManager.Instance.GlobalGameData.material1);

        // Kill20 stands at 16: reaching floor 4 does not count until it is met.
        var reachFloor = new CollectorEvent { eventType = CollectorEventType.ReachFloor, value = 4 };
        collector.ProcessEvent(reachFloor);
        Assert.True(collector.HasUncompletedCondition(CollectorEventType.ReachFloor));
        collector.ProcessEvent(Kills(4));
        // Kill20 is now met at 20 kills, but a ReachFloor of 3 is below the goal of 4, so the
        // condition stays open until floor 4 is reported again.
        collector.ProcessEvent(new CollectorEvent { eventType = CollectorEventType.ReachFloor, value = 3 });
        Assert.True(collector.HasUncompletedCondition(CollectorEventType.ReachFloor));
        collector.ProcessEvent(reachFloor);
        Assert.False(collector.HasUncompletedCondition(CollectorEventType.ReachFloor));
        // 15 is the sum of every reward paid in this test, the floor reward of 5 included.
        Assert.Equal(15, DataManager.Instance.GlobalGameData.material1);
    }
}
