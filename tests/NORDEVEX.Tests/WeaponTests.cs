/*
 * Runs the player weapon components (bow, sword and shield) against a real entity world. Rig
 * builds a hero with anchors, a mounting slot and a weapon container, registers fake providers,
 * and adds the proximity, projectile, casting and lifetime systems. As a result, weapons find
 * enemies made as plain entities, and their projectiles and hit entities act on those enemies.
 * Each test loads a weapon with Rig.Load, advances frames with Host.Frame or Host.Frames, and then
 * checks entity components, weapon timers and states, and the calls recorded on the fakes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Xunit;

public class WeaponTests
{
    static InventoryItemManifest Items => Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");

    // What CharacterManager does for a weapon: the stats it reads from the item (IWeaponStatProvider), target
    // queries answered by ProximitySystem (IProximityProvider), the slot the item rests in, the anchors around the hero.
    class Rig
    {
        public Fake<IWeaponStatProvider> Stats = Fake<IWeaponStatProvider>.Make();
        public Fake<IMountingProvider> Mounting = Fake<IMountingProvider>.Make();
        public Fake<IMountingSlot> Slot = Fake<IMountingSlot>.Make();
        public Fake<ICharacterActor> Actor = Fake<ICharacterActor>.Make();
        /// <summary>
        /// These objects are handed to the fakes below, and tests change them after Load to alter
        /// the stats and power-ups a weapon reads.
        /// </summary>
        public CharacterStat CharacterStat = new CharacterStat();
        public List<ItemPowerUp> PowerUps = new List<ItemPowerUp>();
        public AnchoringManager Anchoring;
        public Transform Container;
        public EntityManager Em;

        public Rig()
        {
            Host.Reset();
            var hero = new GameObject("Hero");
            var ring = new GameObject("Ring");
            ring.transform.SetParent(hero.transform);
            ring.AddComponent<RingAnchorController>();
            Anchoring = hero.AddComponent<AnchoringManager>();
            Container = new GameObject("WeaponContainer").transform;
            // The slot fake returns a bone, a mounted-item transform under it, and a mesh with a
            // MeshRenderer under that.
            var bone = new GameObject("Bone");
            var mounted = new GameObject("Mounted");
            mounted.transform.SetParent(bone.transform);
            var mesh = new GameObject("Mesh");
            mesh.AddComponent<MeshRenderer>();
            mesh.transform.SetParent(mounted.transform);
            Slot.With("Transform", bone.transform).With("MountedItemTransform", mounted.transform).With("ItemTransform", mesh.transform);
            Mounting.With("GetMountingSlot", Slot.Object);

            // Takes argument 0 as the weapon data and argument 1 as the rarity, and passes the
            // chosen list and the fallback to InventoryItemData.GetTieredValue.
            float Tiered(object[] a, Func<InventoryWeaponData, List<TieredValue>> list, float fallback) =>
                InventoryItemData.GetTieredValue(list((InventoryWeaponData)a[0]), (ItemRarity)a[1], fallback);
            // Range is the tiered value times 0.1, so the fallback 20 becomes 2. The cooldown
            // shield value reads the attackSpeed list. GetWeaponPowerUps writes PowerUps into its
            // second argument and returns null. The fixed 0.25 s target-finding delay is what the
            // retry test measures.
            Stats.With("IsCombatReady", true).With("CharacterStat", CharacterStat).With("GetMountingSlot", Slot.Object)
                .With("GetWeaponTargetFindingDelay", 0.25f)
                .With("GetWeaponDamage", (Func<object[], object>)(a => InventoryItemData.GetTieredDamage(((InventoryWeaponData)a[0]).damage, (ItemRarity)a[1]).baseDamage))
                .With("GetWeaponAttackSpeed", (Func<object[], object>)(a => Tiered(a, w => w.attackSpeed, 1f)))
                .With("GetWeaponCooldownShield", (Func<object[], object>)(a => Tiered(a, w => w.attackSpeed, 1f)))
                .With("GetWeaponRange", (Func<object[], object>)(a => Tiered(a, w => w.range, 20f) * 0.1f))
                .With("GetWeaponCritChance", (Func<object[], object>)(a => Tiered(a, w => w.critChance, 0f)))
                .With("GetWeaponCritModifier", (Func<object[], object>)(a => Tiered(a, w => w.critModifier, 1f)))
                .With("GetWeaponPowerUps", (Func<object[], object>)(a => { a[1] = PowerUps; return null; }));

            // The hero stands at the origin, so enemy positions double as offsets from it.
            var heroPosition = Fake<IHeroPositionProvider>.Make().With("TargetPosition3", float3.zero);
            // Both queries are forwarded to ProximitySystem's static methods, unpacking the
            // arguments in order. The location query asks GetRandomTargets for a single target.
            var proximity = Fake<IProximityProvider>.Make()
                .With("NearestPriorityCachedTargets", (Func<object[], object>)(a => ProximitySystem.NearestPriorityCachedTargets((int)a[0], (float)a[1], (float)a[2], null, (int)a[3], (Allocator)a[4])))
                .With("NearestTargetsAroundLocation", (Func<object[], object>)(a => ProximitySystem.GetRandomTargets(1, (float3)a[0], (float)a[1], (float)a[2], (int)a[3], true)));
            var services = new GameObject("Services");
            // The cleaner and prop provider are passed to TestLifetimeScope.Start while their
            // GameObject is inactive. Their Unity messages run only when it is activated
            // afterwards.
            services.SetActive(false);
            var cleaner = services.AddComponent<DOTweenECSCleaner>();
            var props = services.AddComponent<EntityPropProvider>();
            TestLifetimeScope.Start(cleaner, props, Stats.Object, Actor.Object, heroPosition.Object, proximity.Object,
                Fake<IHeroSystemStat>.Make().Object, Fake<ISoundPlayer>.Make().Object, Fake<ICharacterStatProvider>.Make().With("CharacterStat", CharacterStat).Object,
                Fake<IImpactSpawner>.Make().Object, Fake<IGameStateProvider>.Make().Object, Fake<ISpawnerManager>.Make().Object, Fake<IBreakablePropManager>.Make().Object);
            services.SetActive(true);
            var world = World.DefaultGameObjectInjectionWorld;
            // Only these four systems are added to the default world. Resolve is then called on
            // each IDynamicResolveSystem, after Start has been given the services.
            DefaultWorldInitialization.AddSystemsToRootLevelSystemGroups(world, typeof(ProximitySystem), typeof(ProjectileSystem), typeof(CastingSystem), typeof(LifetimeSystem));
            foreach (var system in world.Systems.OfType<IDynamicResolveSystem>()) system.Resolve();
            Em = world.EntityManager;
        }

        // CharacterManager.LoadWeapon: the item's player prefab instantiated under the weapon container, given its
        // data and providers, then injected.
        public T Load<T>(ItemID id, ItemRarity rarity = default) where T : ItemPlayerBase
        {
            var item = new InstancedItem(Items.GetItem(id), rarity);
            // Instantiates the item's playerPrefabRef under the container and blocks on
            // WaitForCompletion, so Result is ready on the next line.
            var handle = ((InventoryWeaponData)item.ItemData).playerPrefabRef.InstantiateAsync(Container, false);
            handle.WaitForCompletion();
            var player = handle.Result.GetComponent<T>();
            player.SetData(item);
            player.SetAnchorProvider(Anchoring);
            player.SetMountingProvider(Mounting.Object);
            // Injection comes after the data and providers are set.
            CoreLifetimeScope.SharedContainer.Inject(player);
            return player;
        }

        /// <summary>
        /// An enemy is only an entity with move, stat, position and rotation components, with
        /// health equal to maxHealth and a hitDistance of 0.5.
        /// </summary>
        public Entity Enemy(float3 at, float health = 100)
        {
            var e = Em.CreateEntity(typeof(UnitMoveComponent), typeof(UnitStatComponent), typeof(Translation), typeof(Rotation));
            Em.SetComponentData(e, new UnitMoveComponent { hitDistance = 0.5f });
            Em.SetComponentData(e, new UnitStatComponent { health = health, maxHealth = health });
            Em.SetComponentData(e, new Translation { Value = at });
            return e;
        }

        /// <summary>
        /// Projectiles are entities carrying both ProjectileComponent and AttackComponent, copied
        /// out of a Temp array into a managed array.
        /// </summary>
        public Entity[] Projectiles() => Em.CreateEntityQuery(typeof(ProjectileComponent), typeof(AttackComponent)).ToEntityArray(Allocator.Temp).ToArray();
    }

    [Fact]
    public void ABowOffCooldownFindsTheNearestEnemyAndShootsAnArrowWithTheItemsDamageThatHitsIt()
    {
        var rig = new Rig();
        var bow = rig.Load<StandardRangedWeapon>(ItemID.Bow1);
        // Straight ahead of the hero on +z, 6 units away.
        var enemy = rig.Enemy(new float3(0, 0, 6));

        Host.Frame();
        Assert.InRange(bow.actionTimer, 0.1f - 1 / 60f, 1.5f);   // drawn from 0.1 up at Start, the frame's Update counted off
        Entity arrow = Entity.Null;
        // Up to 120 frames for the first projectile to appear.
        for (int i = 0; i < 120 && arrow == Entity.Null; i++) { Host.Frame(); arrow = rig.Projectiles().FirstOrDefault(); }

        Assert.NotEqual(Entity.Null, arrow);
        var attack = rig.Em.GetComponentData<AttackComponent>(arrow);
        // The arrow carries Bow1's Tier1 damage of 8, the instance ID of the loaded item, and the
        // weapon ID.
        Assert.Equal(8f, attack.damage);
        Assert.Equal(bow.InstancedItem.InstanceID, attack.itemInstanceID);
        Assert.Equal(ItemID.Bow1, attack.weapon);
        // Direction (0, ·, 1) points along +z at the enemy, and cleanDistance is 8.
        var flight = rig.Em.GetComponentData<ProjectileComponent>(arrow);
        Assert.Equal(0f, flight.direction.x, 3);
        Assert.Equal(1f, flight.direction.z, 3);
        Assert.Equal(8f, flight.cleanDistance);
        Assert.True(bow.IsInAction);

        Host.Frames(60);
        Assert.False(bow.IsInAction);
        // After 60 more frames the enemy has taken one hit. The lower bound 88 allows for 8 damage
        // scaled by up to 1.5, the crit modifier asserted in the pierce test.
        Assert.InRange(rig.Em.GetComponentData<UnitStatComponent>(enemy).health, 100 - 8 * 1.5f, 92f);
        Assert.Contains(rig.Mounting.Calls, c => c.name == "ShowItem");
    }

    [Fact]
    public void ASwordSlashEnablesItsHitEntityAtTheBladeWithTheItemsDamageThenHidesItAndEndsTheAction()
    {
        var rig = new Rig();
        var sword = rig.Load<StandardMeleeWeapon>(ItemID.Sword1);
        // 1.8 units ahead on +z.
        var enemy = rig.Enemy(new float3(0, 0, 1.8f));

        Host.Frame();
        // The blade entity already exists and is Disabled before any swing. The swing enables this
        // same entity rather than creating one, which is why it is checked again later.
        var blade = sword.AttackEntity;
        Assert.True(rig.Em.HasComponent<Disabled>(blade));
        Assert.False(sword.AttackTransform.gameObject.activeSelf);
        for (int i = 0; i < 120 && !sword.IsInAction; i++) Host.Frame();
        Assert.True(sword.IsInAction);
        // Starting the swing hides the mounted item exactly once and activates the attack
        // transform.
        Assert.Single(rig.Mounting.CallsTo("HideItem"));
        Assert.True(sword.AttackTransform.gameObject.activeSelf);

        // The blade turns on a few frames into the swing, in AttackState.Attack, at the attack
        // transform's world position and with Sword1's damage of 10.
        for (int i = 0; i < 60 && rig.Em.HasComponent<Disabled>(blade); i++) Host.Frame();
        Assert.False(rig.Em.HasComponent<Disabled>(blade));
        Assert.Equal(AttackState.Attack, sword.AttackState);
        Assert.Equal(10f, rig.Em.GetComponentData<AttackComponent>(blade).damage);
        Assert.Equal((float3)(Vector3)sword.AttackTransform.position, rig.Em.GetComponentData<Translation>(blade).Value);

        // Ending the action disables the blade again, deactivates the transform and shows the item
        // once.
        for (int i = 0; i < 60 && sword.IsInAction; i++) Host.Frame();
        Assert.False(sword.IsInAction);
        Assert.True(rig.Em.HasComponent<Disabled>(blade));
        Assert.False(sword.AttackTransform.gameObject.activeSelf);
        Assert.Single(rig.Mounting.CallsTo("ShowItem"));

        // The blade's entity stays between swings; the next swing hits the same enemy again.
        var health = rig.Em.GetComponentData<UnitStatComponent>(enemy).health;
        Assert.True(health < 100);
        // Up to 150 frames for a second swing to lower health again.
        for (int i = 0; i < 150 && rig.Em.GetComponentData<UnitStatComponent>(enemy).health == health; i++) Host.Frame();
        Assert.True(rig.Em.GetComponentData<UnitStatComponent>(enemy).health < health);
    }

    [Fact]
    public void AShieldParriesOnceThenRefusesUntilItsCooldownRunsOutAndTellsTheStatProviderEachChange()
    {
        var rig = new Rig();
        var shield = rig.Load<StandardShieldPlayer>(ItemID.Shield1);
        Host.Frame();
        Assert.True(shield.IsReady);

        // Activate succeeds once, then refuses while counting down. The single
        // ItemPlayStatusChanged call so far has InCountdown as its second argument, and the item
        // was hidden and shown once each.
        Assert.True(shield.Activate());
        Assert.False(shield.IsReady);
        Assert.False(shield.Activate());
        Assert.Equal(ItemPlayStatus.InCountdown, rig.Stats.CallsTo("ItemPlayStatusChanged").Single()[1]);
        Assert.Single(rig.Mounting.CallsTo("HideItem"));
        Assert.Single(rig.Mounting.CallsTo("ShowItem"));

        // Readiness returns somewhere between 60 and 130 frames after activation. The last status
        // change then carries Ready, and Activate succeeds again.
        Host.Frames(60);
        Assert.False(shield.IsReady);
        Host.Frames(70);
        Assert.True(shield.IsReady);
        Assert.Equal(ItemPlayStatus.Ready, rig.Stats.CallsTo("ItemPlayStatusChanged").Last()[1]);
        Assert.True(shield.Activate());
    }

    [Fact]
    public void AWeaponWithNoTargetRetriesAfterTheTargetFindingDelayStillReadyAndAfterAnAttackWaitsItsAttackSpeedWithinItsJitter()
    {
        var rig = new Rig();
        var sword = rig.Load<StandardMeleeWeapon>(ItemID.Sword1);
        Host.Frame();
        // With no enemy, the first frame's search fails. The weapon then becomes ready with
        // actionTimer within 0.02 below the 0.25 target-finding delay.
        Assert.False(sword.IsReady);
        for (int i = 0; i < 120 && !sword.IsReady; i++) Host.Frame();
        Assert.True(sword.IsReady);
        // Five more frames still leave it ready with no attack counted.
        Assert.InRange(sword.actionTimer, 0.25f - 0.02f, 0.25f);
        Host.Frames(5);
        Assert.True(sword.IsReady);
        Assert.Equal(0, sword.AttackCount);

        // An enemy at (1,0,1), about 1.41 from the hero.
        rig.Enemy(new float3(1, 0, 1));
        for (int i = 0; i < 30 && !sword.IsInAction; i++) Host.Frame();
        Assert.True(sword.IsInAction);
        Assert.Equal(1, sword.AttackCount);
        // After the attack, actionTimer lies within 10% either side of 1.2, with 0.02 of slack
        // below, and the weapon is no longer ready.
        Assert.InRange(sword.actionTimer, 1.2f * 0.9f - 0.02f, 1.2f * 1.1f);
        Assert.False(sword.IsReady);
    }

    [Fact]
    public void AnArrowPiercesItsCountingPassesPlusTheHerosRoundedPierceAndItsFlooredPierceBonusesAndCarriesTheCritStats()
    {
        var rig = new Rig();
        var bow = rig.Load<StandardRangedWeapon>(ItemID.Bow1);
        // The expected count is 1 + 1 + 1: the arrow's own 1, the hero's pierce of 0.6 rounded to
        // 1, and the bonuses 0.5 + 0.7 = 1.2 floored to 1. Flooring each bonus on its own would
        // give 0.
        rig.CharacterStat.pierce = 0.6f;
        rig.PowerUps.Add(new ItemPowerUp { itemStatID = ItemStatID.Pierce, value = 0.5f });
        rig.PowerUps.Add(new ItemPowerUp { itemStatID = ItemStatID.Pierce, value = 0.7f });
        Host.Frame();

        var attack = bow.CreateAttackComponent();
        Assert.Equal(1 + 1 + 1, attack.passthroughCount);
        Assert.False(attack.alwayPassthrough || attack.passthroughOnCrit);
        // Crit chance 0.1 and modifier 1.5 are Bow1's Tier1 tiered values, read through the Stats
        // fake.
        Assert.Equal(0.1f, attack.critChance, 3);
        Assert.Equal(1.5f, attack.critModifier, 3);
    }

    [Fact]
    public void AProcOnABowSpawnsItsOnHitArrowsAfterTheirDelayMarkedSoTheyCannotChainAndAMarkedProcSpawnsNone()
    {
        var rig = new Rig();
        var bow = rig.Load<StandardRangedWeapon>(ItemID.Bow1);
        rig.PowerUps.Add(new ItemPowerUp { itemStatID = ItemStatID.ChanceProjectilesOnHit, value = 1 });
        rig.PowerUps.Add(new ItemPowerUp { itemStatID = ItemStatID.ProjectilesOnHitAmount, value = 2 });
        var struck = rig.Enemy(new float3(0, 0, 6));
        rig.Enemy(new float3(2, 0, 7));
        Host.Frame();
        // A timer of 100 keeps the bow from firing on its own, so every projectile counted comes
        // from a proc.
        bow.actionTimer = 100;

        // A proc already marked cantDoMainProcEventHandler spawns nothing over 12 frames.
        bow.HandleProc(new ProcPoint { instanceID = bow.InstancedItem.InstanceID, position = new float3(0, 0, 6), entityPosition = new float3(0, 0, 6), enProc = struck, cantDoMainProcEventHandler = true });
        Host.Frames(12);
        Assert.Empty(rig.Projectiles());

        // An unmarked proc spawns its two arrows after a delay: none on the next frame, both
        // within eight more. Each arrow is marked and discard-flagged so it cannot proc again, and
        // it carries the struck enemy as enProc.
        bow.HandleProc(new ProcPoint { instanceID = bow.InstancedItem.InstanceID, position = new float3(0, 0, 6), entityPosition = new float3(0, 0, 6), enProc = struck });
        Host.Frame();
        Assert.Empty(rig.Projectiles());
        Host.Frames(8);
        var arrows = rig.Projectiles();
        Assert.Equal(2, arrows.Length);
        Assert.All(arrows, a =>
        {
            var attack = rig.Em.GetComponentData<AttackComponent>(a);
            Assert.True(attack.cantDoMainProcEventHandler && attack.useDiscardAtk);
            Assert.Equal(struck, attack.enProc);
        });
    }
}
