/*
 * Tests for the game's ECS systems run in the default World: traps rising near the hero, a
 * stationary charge, projectiles hitting enemies, and lifetimes. Each test resets the host, starts
 * a TestLifetimeScope with fakes (and the real tween cleaner for attacks), adds the systems under
 * test through Systems, creates entities with the components those systems read, then steps frames
 * and checks component data or the calls the fakes recorded. The frame counts match 1/60 s per
 * frame: a shot at 10 units a second is 2 units out after 12 frames.
 */
using System;
using System.Linq;
using NORDEVEX;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Xunit;

public class EcsTests
{
    // What WorldContainer.InitWorld and EnableSystems do for the given systems: add them to the default World's
    // root groups, then Resolve those that resolve their services from the shared container.
    static EntityManager Systems(params Type[] systems)
    {
        var world = World.DefaultGameObjectInjectionWorld;
        DefaultWorldInitialization.AddSystemsToRootLevelSystemGroups(world, systems);
        // All resolvable systems in the world resolve again, not only the ones just added, and
        // they read the shared container, so the test's scope must be started before this call.
        foreach (var system in world.Systems.OfType<IDynamicResolveSystem>()) system.Resolve();
        return world.EntityManager;
    }

    static Entity Trap(EntityManager em, TrapID id, float3 position)
    {
        var e = em.CreateEntity(typeof(TrapComponent), typeof(Translation), typeof(Rotation));
        // The trap starts Idle with the spikes-up and spikes-down animations.
        em.SetComponentData(e, new TrapComponent { trapID = id, appearAnimationType = StreamAnimationType.SpikesTrapUp, secondAnimationType = StreamAnimationType.SpikesTrapDown, currentState = TrapState.Idle });
        em.SetComponentData(e, new Translation { Value = position });
        em.SetComponentData(e, new Rotation { Value = quaternion.identity });
        return e;
    }

    [Fact]
    public void DistanceTrapRisesAndDropsOnceWhileTheHeroStaysNearAndAgainWhenTheHeroLeavesAndComesBack()
    {
        Host.Reset();
        var hero = Fake<IHeroPositionProvider>.Make().With("TargetPosition3", new float3(20, 0, 20));
        var traps = Fake<ITrapManager>.Make();
        TestLifetimeScope.Start(hero.Object, Fake<IHeroSystemStat>.Make().Object, Fake<IGameStateProvider>.Make().Object, traps.Object);
        var em = Systems(typeof(TrapSystem));
        var trap = Trap(em, TrapID.RockBreak, new float3(0, -1, 0));

        // Hero far away: nothing falls and the trap stays sunk at y = -1.
        Host.Frames(20);
        Assert.Empty(traps.CallsTo("SpawnFallingTrap"));
        Assert.Equal(-1f, em.GetComponentData<Translation>(trap).Value.y, 3);

        // Range is measured from the trap's +2,+2 point (radius 3, circle): (3, 0, 2) is 1 away.
        hero.Values["TargetPosition3"] = new float3(3, 0, 2);
        Host.Frames(60);
        // One fall, carrying the trap's ID and the point (2, 0, 2); the trap has risen to y = 0.
        var fall = Assert.Single(traps.CallsTo("SpawnFallingTrap"));
        Assert.Equal(TrapID.RockBreak, fall[0]);
        Assert.Equal(new float3(2, 0, 2), fall[1]);
        Assert.Equal(0f, em.GetComponentData<Translation>(trap).Value.y, 3);

        hero.Values["TargetPosition3"] = new float3(20, 0, 20);
        // After the hero has been away 120 frames the trap is sunk again, and coming back triggers
        // a second fall, two in total.
        Host.Frames(120);
        Assert.Equal(-1f, em.GetComponentData<Translation>(trap).Value.y, 3);
        hero.Values["TargetPosition3"] = new float3(3, 0, 2);
        Host.Frames(30);
        Assert.Equal(2, traps.CallsTo("SpawnFallingTrap").Count());
    }

    [Fact]
    public void DiamondTrapsReachTheCornersOfTheirSquareCircleTrapsDoNotAndNoTrapWakesForADeadHero()
    {
        Host.Reset();
        // (4.5, 4.5) is (2.5, 2.5) from each trap's +2,+2 point: about 3.54 away, beyond a
        // radius-3 circle, while neither axis exceeds 3.
        var hero = Fake<IHeroPositionProvider>.Make().With("TargetPosition3", new float3(4.5f, 0, 4.5f));
        var stat = Fake<IHeroSystemStat>.Make();
        var traps = Fake<ITrapManager>.Make();
        TestLifetimeScope.Start(hero.Object, stat.Object, Fake<IGameStateProvider>.Make().Object, traps.Object);
        var em = Systems(typeof(TrapSystem));
        Trap(em, TrapID.RockBreak, float3.zero);
        Trap(em, TrapID.IcicleBreak, new float3(0, 0, 20));

        Host.Frames(30);
        Assert.Empty(traps.CallsTo("SpawnFallingTrap"));

        // IsHeroDead is read from the fake's Values; while it is true the hero standing in range
        // of the IcicleBreak trap wakes nothing.
        stat.Values["IsHeroDead"] = true;
        hero.Values["TargetPosition3"] = new float3(4.5f, 0, 24.5f);
        Host.Frames(30);
        Assert.Empty(traps.CallsTo("SpawnFallingTrap"));

        stat.Values["IsHeroDead"] = false;
        Host.Frames(30);
        // Alive again, the hero at the same spot triggers exactly one fall, the IcicleBreak one,
        // and the RockBreak trap still does not fall.
        Assert.Equal(TrapID.IcicleBreak, Assert.Single(traps.CallsTo("SpawnFallingTrap"))[0]);
    }

    [Fact]
    public void StationaryChargeTurnsTowardItsDirectionOverItsFrameWindowRaisesTheSpawnFlagPerIntervalThenEnds()
    {
        Host.Reset();
        TestLifetimeScope.Start(Fake<IHeroPositionProvider>.Make().Object);
        var em = Systems(typeof(UnitChargeSystem));
        // DisplayFrame 15 lies inside the window that starts at frame 10 and lasts 20.
        var unit = em.CreateEntity(typeof(ChargeComponent), typeof(UnitMoveComponent), typeof(SeekTarget), typeof(Translation), typeof(Rotation),
            typeof(FrameControlComponent), typeof(DisplayFrame), typeof(AnimatorComponent));
        // parameters: x distance, z window length, w first frame; additionalParameters.x the spawn interval (share of the window).
        em.SetComponentData(unit, new ChargeComponent
        {
            chargePattern = UnitChargePattern.StationaryAndRotate, chargeBehaviour = UnitChargeBehaviour.SpawnProjectileBetweenInterval,
            chargeDirection = new float3(1, 0, 0), currentQuaternion = quaternion.identity,
            parameters = new float4(1, 0, 20, 10), additionalParameters = new float4(0.1f, 0, 0, 0)
        });
        em.SetComponentData(unit, new UnitMoveComponent { charging = true, chargeSystem = true });
        em.SetComponentData(unit, new FrameControlComponent { fps = 30, trackSpeeds = new float3(1, 0, 0) });
        em.SetComponentData(unit, new Rotation { Value = quaternion.identity });
        em.SetComponentData(unit, new DisplayFrame { Value = 15 });

        // Facing turned 22.5° from +z toward +x, consistent with a quarter of the 90° turn for
        // frame 15 being a quarter of the way through the window.
        Host.Frame();
        var facing = math.mul(em.GetComponentData<Rotation>(unit).Value, new float3(0, 0, 1));
        Assert.Equal(math.sin(math.radians(22.5f)), facing.x, 3);
        Assert.False(em.GetComponentData<ChargeComponent>(unit).boolParameter);
        // Four frames later the spawn flag is up; the interval is 0.1 of a 20-frame window.
        Host.Frames(4);
        Assert.True(em.GetComponentData<ChargeComponent>(unit).boolParameter);

        // Frame 30 is the window's end: charging, chargeSystem and the spawn flag are all cleared.
        em.SetComponentData(unit, new DisplayFrame { Value = 30 });
        Host.Frame();
        var move = em.GetComponentData<UnitMoveComponent>(unit);
        Assert.False(move.charging || move.chargeSystem || em.GetComponentData<ChargeComponent>(unit).boolParameter);
    }

    // The services ProjectileSystem, CastingSystem and LifetimeSystem resolve: the real tween cleaner, and doubles for
    // the managers that implement the rest in the game (TAGameManager, CharacterManager, AutoSpawnManager,
    // ImpactManager, BreakablePropManager). LifetimeSystem resolves in OnCreate, so the scope comes first.
    static EntityManager AttackSystems(Fake<IGameStateProvider> state, Fake<ICharacterActor> actor, Fake<ISpawnerManager> spawner)
    {
        // The cleaner's GameObject stays inactive until the scope holds the component, and is
        // activated only after Start.
        var cleaner = new GameObject("DOTweenECSCleaner");
        cleaner.SetActive(false);
        TestLifetimeScope.Start(cleaner.AddComponent<DOTweenECSCleaner>(), state.Object, actor.Object, spawner.Object, Fake<IHeroPositionProvider>.Make().Object,
            Fake<IImpactSpawner>.Make().Object, Fake<IBreakablePropManager>.Make().Object);
        cleaner.SetActive(true);
        return Systems(typeof(ProjectileSystem), typeof(CastingSystem), typeof(LifetimeSystem));
    }

    static Entity Enemy(EntityManager em, float z, float health)
    {
        var e = em.CreateEntity(typeof(UnitMoveComponent), typeof(UnitStatComponent), typeof(Translation), typeof(Rotation), typeof(Flash));
        // hitDistance 0.5 is how close a shot must come; health starts at max, worth 3 experience.
        em.SetComponentData(e, new UnitMoveComponent { hitDistance = 0.5f });
        em.SetComponentData(e, new UnitStatComponent { health = health, maxHealth = health, experience = 3 });
        em.SetComponentData(e, new Translation { Value = new float3(0, 0, z) });
        return e;
    }

    // A straight shot from the origin along +z at 10 units a second, as the ranged weapons set one up.
    static Entity Shot(EntityManager em, AttackComponent attack, float cleanDistance = 20)
    {
        // cleanDistance defaults to 20, well beyond any enemy these tests place; the 3-second
        // lifetime exceeds every shot test's frame count.
        var e = em.CreateEntity(typeof(ProjectileComponent), typeof(AttackComponent), typeof(LifeTimeComponent), typeof(Translation), typeof(Rotation));
        em.SetComponentData(e, new ProjectileComponent
        {
            projectileOrbitType = ProjectileOrbitType.Line, direction = new float3(0, 0, 1), speed = 10,
            changeCleanDistance = true, cleanDistance = cleanDistance, cleanMode = ProjectileCleanMode.Destroy
        });
        em.SetComponentData(e, attack);
        em.SetComponentData(e, new LifeTimeComponent { lifetime = 3, totalLifetime = 3 });
        em.SetComponentData(e, new Rotation { Value = quaternion.identity });
        return e;
    }

    static Entity Timed(EntityManager em, LifeTimeComponent lifetime, float3 at = default)
    {
        var e = em.CreateEntity(typeof(LifeTimeComponent), typeof(Translation), typeof(Rotation));
        em.SetComponentData(e, lifetime);
        em.SetComponentData(e, new Translation { Value = at });
        em.SetComponentData(e, new Rotation { Value = quaternion.identity });
        return e;
    }

    [Fact]
    public void AProjectileFliesHitsTheEnemyInItsPathAndIsDestroyedAndTheEnemyLosesHealth()
    {
        Host.Reset();
        var actor = Fake<ICharacterActor>.Make();
        var em = AttackSystems(Fake<IGameStateProvider>.Make(), actor, Fake<ISpawnerManager>.Make());
        var enemy = Enemy(em, 5, 10);
        var shot = Shot(em, new AttackComponent { damage = 4, hitEnemies = true, itemInstanceID = 7 });

        // 12 frames at 10 units a second bring the shot to z = 2, short of the enemy at 5.
        Host.Frames(12);
        Assert.Equal(2f, em.GetComponentData<Translation>(shot).Value.z, 2);
        Assert.Equal(10f, em.GetComponentData<UnitStatComponent>(enemy).health);

        // By frame 42 the shot has hit and been destroyed: health 10 - 4 = 6, the enemy alive,
        // damage statistics reported once.
        Host.Frames(30);
        Assert.False(em.Exists(shot));
        Assert.Equal(6f, em.GetComponentData<UnitStatComponent>(enemy).health);
        Assert.False(em.GetComponentData<UnitMoveComponent>(enemy).die);
        Assert.Single(actor.CallsTo("UpdateDamageStatistics"));
    }

    [Fact]
    public void AShotHitsOneEnemyMoreThanItsPassThroughCountKillsThoseOutOfHealthAndReportsTheDeaths()
    {
        Host.Reset();
        var actor = Fake<ICharacterActor>.Make();
        var spawner = Fake<ISpawnerManager>.Make();
        var em = AttackSystems(Fake<IGameStateProvider>.Make(), actor, spawner);
        var first = Enemy(em, 3, 4);
        var second = Enemy(em, 6, 10);
        var third = Enemy(em, 9, 10);
        // passthroughCount 1 lets the shot hit two enemies: the first (4 health) dies to 4 damage,
        // the second drops to 6, the third at z = 9 is untouched.
        var shot = Shot(em, new AttackComponent { damage = 4, hitEnemies = true, passthroughCount = 1 });

        Host.Frames(70);
        Assert.False(em.Exists(shot));
        Assert.True(em.GetComponentData<UnitMoveComponent>(first).die);
        Assert.Equal(6f, em.GetComponentData<UnitStatComponent>(second).health);
        Assert.Equal(10f, em.GetComponentData<UnitStatComponent>(third).health);
        // The one death is reported once for experience and once to the spawner's count.
        Assert.Single(actor.CallsTo("AddExperienceBatch"));
        Assert.Single(spawner.CallsTo("UpdateCounting"));
    }

    [Fact]
    public void OnlyAHitWithAProcForTheWeaponsHandlerHandsItAProcPointAHitCarryingAStatusProcDoesNot()
    {
        Host.Reset();
        var procs = new System.Collections.Generic.List<int>();
        // The fake calls this Func for DispatchProcEffects, collecting each proc point's instance
        // ID from the NativeList it receives.
        var actor = Fake<ICharacterActor>.Make().With("DispatchProcEffects", (Func<object[], object>)(a =>
        {
            foreach (var p in (NativeList<ProcPoint>)a[0]) procs.Add(p.instanceID);
            return null;
        }));
        var em = AttackSystems(Fake<IGameStateProvider>.Make(), actor, Fake<ISpawnerManager>.Make());
        Enemy(em, 3, 10);
        // alwayPassthrough lets both shots go on through the enemy, and chance 1 makes every proc
        // roll succeed.
        Shot(em, new AttackComponent { damage = 1, hitEnemies = true, itemInstanceID = 1, alwayPassthrough = true, hasProc = true,
            procData = new ProcData { useProcHandler = true, chance = 1 } });
        Shot(em, new AttackComponent { damage = 1, hitEnemies = true, itemInstanceID = 2, alwayPassthrough = true, hasProc = true,
            procData = new ProcData { statusEffectID = StatusEffectID.Staggered, chance = 1 } });

        Host.Frames(30);
        // Only item 1, whose proc uses the handler, reaches it; item 2's Staggered proc does not.
        Assert.Equal(new[] { 1 }, procs);
    }

    [Fact]
    public void AShotThatHitsNothingIsDestroyedOnceItIsPastItsCleanDistance()
    {
        Host.Reset();
        var em = AttackSystems(Fake<IGameStateProvider>.Make(), Fake<ICharacterActor>.Make(), Fake<ISpawnerManager>.Make());
        var shot = Shot(em, new AttackComponent { damage = 4, hitEnemies = true }, cleanDistance: 5);

        // 28 frames is about 4.67 units, still inside 5; 32 frames is about 5.33, past it.
        Host.Frames(28);
        Assert.True(em.Exists(shot));
        Host.Frames(4);
        Assert.False(em.Exists(shot));
    }

    [Fact]
    public void ExpiredEntitiesGoAndLeaveTheirBirthPropKeepAliveOnesStayAndTheEndOfALevelTakesForceCleanOnesAtOnce()
    {
        Host.Reset();
        var state = Fake<IGameStateProvider>.Make();
        var em = AttackSystems(state, Fake<ICharacterActor>.Make(), Fake<ISpawnerManager>.Make());
        var plain = Timed(em, new LifeTimeComponent { lifetime = 0.1f, totalLifetime = 0.1f });
        var flask = Timed(em, new LifeTimeComponent { lifetime = 0.1f, totalLifetime = 0.1f, birthAtDead = true, birthPropID = EntityPropID.PoisonCloud }, new float3(3, 0, 4));
        var kept = Timed(em, new LifeTimeComponent { lifetime = 0.1f, keepAlive = true, forceClean = true });
        var lingering = Timed(em, new LifeTimeComponent { lifetime = 100, forceClean = true });

        // 3 frames (0.05 s) leave both alive; 9 frames (0.15 s) pass their 0.1 s lifetime.
        Host.Frames(3);
        Assert.True(em.Exists(plain) && em.Exists(flask));
        Host.Frames(6);
        Assert.False(em.Exists(plain) || em.Exists(flask));
        // keepAlive holds the lifetime at 0.1 without counting down.
        Assert.Equal(0.1f, em.GetComponentData<LifeTimeComponent>(kept).lifetime);
        var left = em.CreateEntityQuery(typeof(LifeTimeComponent)).ToEntityArray(Allocator.Temp).ToArray();
        // Besides kept and lingering exactly one entity with a lifetime remains: the PoisonCloud
        // born at the flask's (3, 0, 4), lasting 4 seconds.
        var cloud = Assert.Single(left, e => e != kept && e != lingering);
        Assert.Equal(new float3(3, 0, 4), em.GetComponentData<Translation>(cloud).Value);
        Assert.Equal(4f, em.GetComponentData<LifeTimeComponent>(cloud).totalLifetime);

        // At the end of a level the forceClean entity with 100 s left goes in one frame, while
        // kept survives despite its forceClean.
        state.Values["IsEndOfLevelState"] = true;
        Host.Frame();
        Assert.False(em.Exists(lingering));
        Assert.True(em.Exists(kept));
    }
}
