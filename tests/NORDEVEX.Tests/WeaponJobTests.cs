using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using NORDEVEX.FSM;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using VContainer;
using Xunit;

// Every weapon item as a user gets it: put in the hero's bag on a floor (the inventory's own insert, then the floor's
// weapon sync), a creep spawned nearby to walk into reach, and the floor played until the weapon's attack has killed a
// creep through the hit system (the kill credited to the weapon's instance) and its own behaviour has shown. A floor
// that ends on its time limit is left through the shop's Next Floor, and the weapon tried again on the next one.
public class WeaponJobTests
{
    const string Shop = "Game/Canvas/InventoryManagementScreen";

    static T Get<T>() => CoreLifetimeScope.SharedContainer.Resolve<T>();
    static EntityManager Em => World.DefaultGameObjectInjectionWorld.EntityManager;
    static bool Playing => GameStateMachine.Instance.IsState(StateID.GamePlaying) && Get<ILevelSpawner>().IsLevelStarted;
    static Entity[] All(params ComponentType[] types) => Em.CreateEntityQuery(types).ToEntityArray(Allocator.Temp).ToArray();

    // An attack entity of the weapon's instance besides the weapon's own hit entity: what a proc or trigger spawns.
    static bool Spawned(ItemPlayerBase w) => All(typeof(AttackComponent))
        .Any(e => e != (w as StandardMeleeWeapon)?.AttackEntity && Em.GetComponentData<AttackComponent>(e).itemInstanceID == w.InstancedItem.InstanceID);

    // The weapon's own hit entity as its attack last set it.
    static AttackComponent Own(ItemPlayerBase w) => Em.GetComponentData<AttackComponent>(((StandardMeleeWeapon)w).AttackEntity);

    static bool CreepNear(float3 at) => All(typeof(UnitMoveComponent), typeof(Translation))
        .Any(e => !Em.GetComponentData<UnitMoveComponent>(e).die && math.distance(Em.GetComponentData<Translation>(e).Value, at) < 4f);

    // The bag's items (the weapon first), whether the weapon attacks, and what shows its own behaviour at work (null:
    // its kill is enough). The ranged half goes in the same list.
    static readonly (ItemID[] items, bool kills, Func<ItemPlayerBase, bool> shows)[] Weapons =
    {
        (new[] { ItemID.AOE_Ring1, ItemID.Shield1, ItemID.Shield1 }, true, Spawned),
        (new[] { ItemID.Fist1 }, true, Spawned),
        (new[] { ItemID.Fist2 }, true, Spawned),
        (new[] { ItemID.Fist3 }, true, null),
        (new[] { ItemID.WP_U_AbyssalCleaver }, true, Spawned),
        (new[] { ItemID.Flail1 }, true, Spawned),
        (new[] { ItemID.Sickle1 }, true, w => w.InstancedItem.DamageReduced > 0),
        (new[] { ItemID.Halberd1 }, true, w => Own(w).multihit),
        (new[] { ItemID.WP_U_DivinePunisher }, true, w => Own(w).procData.statusEffectID == StatusEffectID.Burn),
        (new[] { ItemID.Spear1 }, true, Spawned),
        (new[] { ItemID.GreatAxe1 }, true, w => w.GetTrailInfo().pattern == TrailPattern.Whirlwind),
        (new[] { ItemID.WP_U_BannerOfHeaven }, true, w => Own(w).multihit),
        (new[] { ItemID.WP_U_BuilderHand }, true, Spawned),
        (new[] { ItemID.Scythe1 }, true, null),
        (new[] { ItemID.Sword2 }, true, w => Own(w).procData.statusEffectID is StatusEffectID.Burn or StatusEffectID.Chill),
        (new[] { ItemID.Rapier1 }, true, w => w.InstancedItem.AttackSpeedBonus > 0),
        (new[] { ItemID.Scimitar1 }, true, w => Own(w).critProc == 1),
        (new[] { ItemID.GreatHammer1 }, true, Spawned),
        (new[] { ItemID.GreatSword1 }, true, Spawned),
        (new[] { ItemID.Sword3 }, true, Spawned),
        (new[] { ItemID.Mace1 }, true, Spawned),
        (new[] { ItemID.AOE_Ring2 }, false, w => All(typeof(DebuffDomainComponent)).Select(e => Em.GetComponentData<DebuffDomainComponent>(e))
            .Any(d => d.domainID == DebuffDomainID.FeastDomain && d.radius > 0 && math.distance(d.position, Get<IHeroPositionProvider>().TargetPosition3) < 0.1f)),
        (new[] { ItemID.U_Antler_1 }, true, Spawned),
    };

    [Fact]
    public void EachWeaponInTheBagKillsACreepInReachThroughTheHitSystemAndItsBehaviourShows()
    {
        PlayerSession.NewSaveFolder();
        var failed = new List<string>();
        IEnumerable<string> Script()
        {
            yield return "frames 10";
            yield return "click Game/MainMenuRoot/MenuCanvas/MainMenuScreen/Buttons/Start";
            yield return "frames 60";
            for (int i = 0; i < 16; i++) yield return "press Left Vertical+";
            yield return "frames 2";
            yield return "press EnterGate";
            var hero = UnityEngine.Object.FindObjectOfType<CharacterManager>();
            var bag = UnityEngine.Object.FindObjectOfType<InventoryGridHelper>();
            foreach (var (items, kills, shows) in Weapons)
            {
                ItemPlayerBase weapon = null;
                bool Done() => weapon != null && (!kills || weapon.InstancedItem.KillCount > 0) && (shows == null || shows(weapon));
                for (int attempt = 0; attempt < 5 && !Done(); attempt++)
                {
                    for (int n = 0; n < 400 && !Playing; n++)
                        yield return UnityEngine.Host.FindByPath(Shop)?.activeInHierarchy == true ? "click " + Shop + "/BtnNextLevel" : "frames 10";
                    yield return "frames 2";   // the floor's own weapon sync has started its weapons
                    foreach (var placed in bag.InventoryGrid.AllPlacedItems().ToList()) bag.InventoryGrid.RemoveItem(placed);
                    bag.InsertItemsSmart(items.Select(i => (i, ItemRarity.Common)).ToList());
                    hero.SynchronizeWeapons();
                    weapon = Get<IWeaponPlayerManager>().WeaponPlayers.First(p => p.InstancedItem.ItemData.ItemID == items[0]);
                    for (int frame = 0; frame < 300 && Playing && !Done(); frame += 2)
                    {
                        var heroAt = Get<IHeroPositionProvider>().TargetPosition3;
                        if (frame % 30 == 0 && !CreepNear(heroAt)) Get<ISpawnerManager>().ExecuteSpawnCommand(EnemyID.Creep1, heroAt + new float3(3.2f, 0, 1.6f));
                        yield return "frames 2";
                    }
                }
                if (!Done()) failed.Add($"{items[0]}: {weapon.InstancedItem.KillCount} kills, {weapon.AttackCount} attacks, shown {shows == null || shows(weapon)}, {GameStateMachine.Instance.CurrentStateID}, hero health {hero.Health}");
            }
        }
        PlayerSession.Play(Script());

        Assert.True(failed.Count == 0, string.Join("\n", failed));
    }
}
