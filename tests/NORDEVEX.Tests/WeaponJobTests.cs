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

// Every weapon item as a user gets it, in one session: from the scene as Player loads it into a floor, each item in turn
// is put in the hero's bag (the inventory's own insert, then the weapon sync a new floor does), creeps are spawned a few
// steps off, a few at a time, to walk into its reach (the aegis ring pulses only while its shields are ready, which
// contact hits spend; the alchemy flask flies 2.5 m at least), and the floor is played until the hit system has credited
// the item's instance with a kill (it credits only what the item's own attacks dealt) and the weapon's own behaviour
// (its proc, trigger or modifier) has shown. A floor that ends meanwhile is left through the shop's Next Floor.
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

    // The weapon's own hit entity as its attack last set it (none before the weapon's Start).
    static AttackComponent Own(ItemPlayerBase w) => Em.Exists(((StandardMeleeWeapon)w).AttackEntity) ? Em.GetComponentData<AttackComponent>(((StandardMeleeWeapon)w).AttackEntity) : default;

    static int CreepsNear(float3 at) => All(typeof(UnitMoveComponent), typeof(Translation))
        .Count(e => !Em.GetComponentData<UnitMoveComponent>(e).die && math.distance(Em.GetComponentData<Translation>(e).Value, at) < 6f);

    // A step of the floors played for the bag's weapons to kill: a floor that has ended is left through the shop's Next
    // Floor; on one being played a creep is spawned a few steps off (at the hero's side with beside) every 32 frames
    // while fewer than four are near the hero.
    internal static string Hunt(int frame, bool beside = false)
    {
        if (!Playing) return UnityEngine.Host.FindByPath(Shop)?.activeInHierarchy == true ? "click " + Shop + "/BtnNextLevel" : "frames 4";
        var heroAt = Get<IHeroPositionProvider>().TargetPosition3;
        if (frame % 32 == 0 && CreepsNear(heroAt) < 4)
            Get<ISpawnerManager>().ExecuteSpawnCommand(EnemyID.Creep1, heroAt + (beside ? new float3(0.8f, 0, 0.4f) : new float3(4f, 0, 2f)));
        return "frames 4";
    }

    // The bag's items (the weapon first), whether the weapon attacks, and what shows its own behaviour at work (null:
    // its kill is enough).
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
        // A shield kills only by the projectiles its block fires; they live a few frames, so its kill shows them.
        (new[] { ItemID.U_Antler_1 }, true, null),
        // The ranged weapon classes: model controller + behaviour on StandardRangedWeapon.
        (new[] { ItemID.CrossBow1 }, true, null),         // AdvancedCrossbowController + PassthroughOnCritBehavior
        (new[] { ItemID.CrossBow2 }, true, null),         // CrossvolverController + ReloadBehavior
        (new[] { ItemID.CrossBow5 }, true, null),         // RangedWeaponController + MultipleProjectilesBehavior
        (new[] { ItemID.CrossbowMinigun }, true, null),   // LoopingRangedWeaponController, burst shot
        (new[] { ItemID.Staff1 }, true, null),            // StaffController
        (new[] { ItemID.Staff3 }, true, null),            // StaffController + StaffOfFireballBehavior
        (new[] { ItemID.Cannon }, true, null),            // RangedWeaponController + OnImpactBehavior
        (new[] { ItemID.Wand1 }, true, null),             // BeamBehavior (BeamEmitterV2)
        (new[] { ItemID.Wand2 }, true, null),             // IceWandBehavior
        (new[] { ItemID.Wand3 }, true, null),             // FlameBehavior
        (new[] { ItemID.Wand4 }, true, null),             // BeamCastingWeaponBehavior (BeamController)
        (new[] { ItemID.Throw1 }, true, null),            // ThrowingDaggerController + ThrowDaggerBehavior
        (new[] { ItemID.Throw2 }, true, null),            // ThrowingStarController
        (new[] { ItemID.Throw3 }, true, null),            // ThrowHammerController
        // AlchemyLauncherController + AlchemyLauncherBehavior: the flask bursts where it lands, 2.5 m out at least, on the
        // creeps walking in; the sword clears those that reach the hero.
        (new[] { ItemID.AlchemyLauncher, ItemID.Sword1 }, true, null),
    };

    [Fact]
    public void EachWeaponInTheBagKillsACreepInReachThroughTheHitSystemAndItsBehaviourShows()
    {
        PlayerSession.NewSaveFolder();
        var failed = new List<string>();
        IEnumerable<string> Script()
        {
            foreach (var c in ShopJobTests.ToTheGate()) yield return c;
            var hero = UnityEngine.Object.FindObjectOfType<CharacterManager>();
            var bag = UnityEngine.Object.FindObjectOfType<InventoryGridHelper>();
            foreach (var (items, kills, shows) in Weapons)
            {
                ItemPlayerBase weapon = null;
                // The punisher burns after five hits taken on the floor: its creeps come at the hero's side.
                bool hitFirst = items[0] == ItemID.WP_U_DivinePunisher;
                bool Done() => weapon != null && (!kills || weapon.InstancedItem.KillCount > 0) && (shows == null || shows(weapon));
                for (int frame = 0; frame < 2400 && !Done() && !hero.IsHeroDead; frame += 4)
                {
                    if (Playing && weapon == null)   // not placed yet, or gone with the last floor's weapons
                    {
                        yield return "frames 2";   // the floor's own weapon sync has started its weapons
                        foreach (var placed in bag.InventoryGrid.AllPlacedItems().ToList()) bag.InventoryGrid.RemoveItem(placed);
                        bag.InsertItemsSmart(items.Select(i => (i, ItemRarity.Common)).ToList());
                        hero.SynchronizeWeapons();
                        weapon = Get<IWeaponPlayerManager>().WeaponPlayers.First(p => p.InstancedItem.ItemData.ItemID == items[0]);
                    }
                    yield return Hunt(frame, hitFirst);
                }
                if (!Done()) failed.Add($"{items[0]}: {weapon?.InstancedItem.KillCount} kills, {weapon?.AttackCount} attacks, {GameStateMachine.Instance.CurrentStateID}, hero health {hero.Health}");
            }
        }
        PlayerSession.Play(Script());

        Assert.True(failed.Count == 0, string.Join("\n", failed));
    }
}
