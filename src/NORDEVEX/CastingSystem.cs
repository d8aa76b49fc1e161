using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Turns the hero's attacks into hits. Every live attack entity (AttackComponent +
    /// Translation) is compared, brute force, with every live enemy and, when it hits breakables,
    /// with every intact breakable prop: a hit is an enemy within the enemy's hit distance plus the
    /// attack's radius (half its largest scale, 0.5 unscaled), or within its hit distance of the
    /// attack's collider when it has one (a beam, an explosion). An attack hits each enemy once
    /// (EntityHit) while it stays live, or again after hitTimer when it is multihit. A hit:
    /// - rolls crit and super crit, deals the damage (scaled by damageTakenMod) to the enemy's
    ///   UnitStatComponent.health, flashes it and knocks it back from forceOrigin by force;
    /// - at 0 health marks the unit dead (UnitMoveComponent.die, cleaned by UCCleanSystem) and
    ///   records an EnemyDeathData (experience) and an EnemyKilledData;
    /// - spends one of the attack's passthroughCount: a hit with none left (unless alwayPassthrough)
    ///   discards the attack (destroyed at the end of the frame);
    /// - with a proc for the weapon's handler (hasProc, procData.useProcHandler), by its chance, adds a ProcPoint
    ///   for the weapon instance (itemInstanceID); a status proc is not one, so a proc's own hits do not proc again;
    /// - a status proc (procData with hasProc, or procData2, naming a status effect) puts the effect, by its chance, in
    ///   the StatusEffectComponent buffer of a unit it does not kill, or renews it there, for StatusEffectSystem.
    /// A unit whose status effects spent its health dies here too, credited to the effect's item instance. A dead
    /// unit's status effects are counted by status (killWithStatus).
    /// After the pass, on the main thread: ICharacterActor gets the damage by instance id
    /// (UpdateDamageStatistics), the hit count (UpdateHitStatistic), the experience
    /// (AddExperienceBatch), the kills (UpdateKillStatistic) and the proc points
    /// (DispatchProcEffects); ISpawnerManager gets the deaths (UpdateCounting). Breakables lose hp
    /// by the damage and are marked broken at 0, for BreakablePropSystem. Damage numbers are
    /// queued in DamageNumbers when showDamageNumber is on. Does nothing until Resolve has run.
    /// </summary>
    [UpdateAfter(typeof(ProjectileSystem))]
    public partial class CastingSystem : SystemBase, IDynamicResolveSystem
    {
        public static bool showDamageNumber = true;

        /// <summary>
        /// Damage numbers of this frame's hits, for whoever draws them.
        /// </summary>
        public static readonly List<DamageNumberData> DamageNumbers = new List<DamageNumberData>();

        const float hitTimer = 0.25f;

        EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        ICharacterActor _characterActor;
        ISpawnerManager _spawnerManager;
        bool _resolved;
        uint _seed = 1;
        readonly Dictionary<(Entity attack, Entity victim), double> _hitStamps = new Dictionary<(Entity, Entity), double>();
        readonly Dictionary<Entity, int> _passthrough = new Dictionary<Entity, int>();

        struct Victim
        {
            public Entity entity;
            public float3 position;
            public float hitDistance;
            public bool isBreakable;
        }

        public void UnResolve()
        {
            _resolved = false;
        }

        public void Resolve()
        {
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _spawnerManager = CoreLifetimeScope.SharedContainer.Resolve<ISpawnerManager>();
            _resolved = true;
        }

        protected override void OnCreate()
        {
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
        }

        static float AttackRadius(EntityManager entityManager, Entity attack)
        {
            if (entityManager.HasComponent<NonUniformScale>(attack))
            {
                var scale = entityManager.GetComponentData<NonUniformScale>(attack).Value;
                return math.max(scale.x, math.max(scale.y, scale.z)) * 0.5f;
            }
            if (entityManager.HasComponent<Scale>(attack))
                return entityManager.GetComponentData<Scale>(attack).Value * 0.5f;
            return 0.5f;
        }

        // An attack with a collider (a beam's box, an explosion's area) reaches a victim whose hit distance touches the
        // collider, measured in the attack's plane.
        static bool InShape(EntityManager entityManager, Entity attack, float3 attackPos, Victim victim)
        {
            var rotation = entityManager.HasComponent<Rotation>(attack) ? entityManager.GetComponentData<Rotation>(attack).Value : quaternion.identity;
            var point = math.mul(math.inverse(rotation), new float3(victim.position.x, attackPos.y, victim.position.z) - attackPos);
            return entityManager.GetComponentData<PhysicsCollider>(attack).Value.Value.CalculateDistance(
                new PointDistanceInput { Position = point, MaxDistance = victim.hitDistance, Filter = CollisionFilter.Default }, out _);
        }

        // A status proc (not one for the weapon's handler) puts its effect on the unit by its chance, or renews the one
        // there with the longer duration and the larger value; the unit's effects are marked as an enemy's.
        static bool Inflict(EntityManager entityManager, Entity unit, ProcData proc, int instanceID, ref Random random)
        {
            if (proc.useProcHandler || proc.statusEffectID == StatusEffectID.None || !entityManager.HasComponent<StatusEffectComponent>(unit)
                || random.NextFloat() >= proc.chance) return false;
            var buffer = entityManager.GetBuffer<StatusEffectComponent>(unit);
            for (var i = 0; i < buffer.Length; i++)
            {
                if (buffer[i].statusID != proc.statusEffectID) continue;
                var effect = buffer[i];
                effect.duration = math.max(effect.duration, proc.duration);
                effect.value = math.max(effect.value, proc.value);
                effect.previousInstancedItemID = effect.currentInstancedItemID;
                effect.currentInstancedItemID = instanceID;
                buffer[i] = effect;
                return true;
            }
            buffer.Add(new StatusEffectComponent
            {
                statusID = proc.statusEffectID, duration = proc.duration, value = proc.value, isEnemy = true,
                currentInstancedItemID = instanceID, previousInstancedItemID = instanceID
            });
            return true;
        }

        protected override void OnUpdate()
        {
            DamageNumbers.Clear();
            if (!_resolved) return;
            var entityManager = EntityManager;
            var now = Time.ElapsedTime;
            var victims = new List<Victim>();
            var spent = new List<Entity>();
            Entities.ForEach((Entity entity, ref UnitMoveComponent move, ref UnitStatComponent stat, ref Translation translation) =>
            {
                if (move.die || move.invulnerable) return;
                if (stat.health <= 0f) spent.Add(entity);
                else victims.Add(new Victim { entity = entity, position = translation.Value, hitDistance = move.hitDistance > 0f ? move.hitDistance : 0.5f });
            }).WithoutBurst().Run();
            Entities.ForEach((Entity entity, ref BreakablePropComponent prop, ref Translation translation) =>
            {
                if (!prop.CanCastAttack) return;
                victims.Add(new Victim { entity = entity, position = translation.Value, hitDistance = 0.5f, isBreakable = true });
            }).WithoutBurst().Run();

            var attacks = new List<(Entity entity, AttackComponent attack, float3 position)>();
            Entities.ForEach((Entity entity, ref AttackComponent attack, ref Translation translation) =>
            {
                if (attack.discard || attack.isStartDeactive) return;
                attacks.Add((entity, attack, translation.Value));
            }).WithoutBurst().Run();
            // An attack that is not live this frame (gone, discarded, or disabled between the swings of
            // a melee weapon, whose entity stays) forgets whom it hit: its next swing hits them again.
            var live = new HashSet<Entity>();
            foreach (var attack in attacks) live.Add(attack.entity);
            foreach (var key in new List<(Entity attack, Entity victim)>(_hitStamps.Keys))
            {
                if (!live.Contains(key.attack) || !entityManager.Exists(key.victim)) _hitStamps.Remove(key);
            }
            foreach (var key in new List<Entity>(_passthrough.Keys))
            {
                if (!live.Contains(key)) _passthrough.Remove(key);
            }
            if (spent.Count == 0 && (attacks.Count == 0 || victims.Count == 0)) return;

            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer();
            var random = new Random(_seed = _seed * 747796405u + 2891336453u);
            var damageMap = new NativeParallelHashMap<int, float>(16, Allocator.Temp);
            var killCount = new NativeParallelHashMap<int, int>(16, Allocator.Temp);
            var killWithStatus = new NativeParallelHashMap<int, int>(1, Allocator.Temp);
            var killTrack = new NativeList<EnemyKilledData>(4, Allocator.Temp);
            var deaths = new NativeList<EnemyDeathData>(4, Allocator.Temp);
            var procPoints = new NativeList<ProcPoint>(4, Allocator.Temp);
            var lifeSteal = new NativeParallelHashSet<LifeStealData>(1, Allocator.Temp);
            int hitCount = 0, killByCrit = 0, inflicted = 0;

            void Killed(Entity unit, UnitStatComponent stat, ref UnitMoveComponent move, float3 position, int instanceID, bool track)
            {
                move.die = true;
                deaths.Add(new EnemyDeathData { enemyID = stat.enemyID, location = position, exp = stat.discardExp ? 0 : stat.experience, isElite = move.isElite });
                killTrack.Add(new EnemyKilledData { instancedID = instanceID, isElite = move.isElite, position = position, killTrack = track });
                killCount.TryGetValue(instanceID, out var kills);
                killCount[instanceID] = kills + 1;
                if (!entityManager.HasComponent<StatusEffectComponent>(unit)) return;
                var counted = new HashSet<StatusEffectID>();
                foreach (var effect in entityManager.GetBuffer<StatusEffectComponent>(unit))
                {
                    if (!counted.Add(effect.statusID)) continue;
                    killWithStatus.TryGetValue((int)effect.statusID, out var withStatus);
                    killWithStatus[(int)effect.statusID] = withStatus + 1;
                }
            }

            foreach (var unit in spent)
            {
                if (!entityManager.HasComponent<StatusEffectComponent>(unit)) continue;
                var stat = entityManager.GetComponentData<UnitStatComponent>(unit);
                var move = entityManager.GetComponentData<UnitMoveComponent>(unit);
                var instanceID = 0;
                foreach (var effect in entityManager.GetBuffer<StatusEffectComponent>(unit))
                    if (effect.statusID == StatusEffectID.Burn || effect.statusID == StatusEffectID.Bleed) instanceID = effect.currentInstancedItemID;
                Killed(unit, stat, ref move, entityManager.GetComponentData<Translation>(unit).Value, instanceID, false);
                entityManager.SetComponentData(unit, move);
            }

            foreach (var (attackEntity, attackData, attackPos) in attacks)
            {
                var attack = attackData;
                var radius = AttackRadius(entityManager, attackEntity);
                var hasShape = entityManager.HasComponent<PhysicsCollider>(attackEntity) && entityManager.GetComponentData<PhysicsCollider>(attackEntity).IsValid;
                _passthrough.TryGetValue(attackEntity, out var passed);
                foreach (var victim in victims)
                {
                    if (victim.isBreakable ? !attack.hitBreakables && attack.hitEnemies : !attack.hitEnemies && attack.hitBreakables) continue;
                    if (hasShape ? !InShape(entityManager, attackEntity, attackPos, victim) : math.distance(attackPos.xz, victim.position.xz) > victim.hitDistance + radius) continue;
                    if (!entityManager.Exists(victim.entity)) continue;
                    // One hit per attack and victim; multihit attacks hit again after hitTimer.
                    if (_hitStamps.TryGetValue((attackEntity, victim.entity), out var stamp)
                        && (!attack.multihit || now - stamp < hitTimer)) continue;
                    _hitStamps[(attackEntity, victim.entity)] = now;

                    var damage = attack.useDamageRange ? random.NextFloat(attack.damageRange.x, attack.damageRange.y) : attack.damage;
                    var isCrit = random.NextFloat() < attack.critChance;
                    var isSuperCrit = isCrit && random.NextFloat() < attack.superCritChance;
                    if (isCrit) damage *= attack.critModifier > 0f ? attack.critModifier : 1f;
                    if (isSuperCrit) damage *= attack.superCritModifier > 0f ? attack.superCritModifier : 1f;
                    if (attack.damageScalingDistance > 0f)
                    {
                        var t = math.saturate(math.distance(attack.forceOrigin, victim.position) / attack.damageScalingDistance);
                        damage *= math.lerp(1f, attack.damageScaleAtMaxDistance, t);
                    }
                    if (damage <= 0f && attack.noDamageNoHit) continue;

                    hitCount++;
                    var direction = math.normalizesafe(new float3(victim.position.x - attack.forceOrigin.x, 0f, victim.position.z - attack.forceOrigin.z));
                    if (victim.isBreakable)
                    {
                        var prop = entityManager.GetComponentData<BreakablePropComponent>(victim.entity);
                        prop.hp -= damage;
                        prop.force = attack.force;
                        prop.forceOrigin = attack.forceOrigin;
                        if (prop.hp <= 0f) prop.isBroken = true;
                        entityManager.SetComponentData(victim.entity, prop);
                        if (attack.discardBreakable) attack.discard = true;
                    }
                    else
                    {
                        var stat = entityManager.GetComponentData<UnitStatComponent>(victim.entity);
                        var move = entityManager.GetComponentData<UnitMoveComponent>(victim.entity);
                        if (stat.damageTakenMod > 0f) damage *= stat.damageTakenMod;
                        stat.health -= damage;
                        if (!move.isKnockbackResist && attack.force > 0f)
                        {
                            move.knockbackDirection = direction;
                            move.knockbackForce = attack.force;
                        }
                        if (entityManager.HasComponent<Flash>(victim.entity))
                            entityManager.SetComponentData(victim.entity, new Flash { Value = 1f });
                        damageMap.TryGetValue(attack.itemInstanceID, out var dealt);
                        damageMap[attack.itemInstanceID] = dealt + damage;
                        var killed = stat.health <= 0f && !move.die;
                        // The hit leeches with the attack's life-steal chance, raised by its on-kill bonus.
                        if (random.NextFloat() < attack.lifesteal + (killed ? attack.extraLifeStealOnKill : 0f))
                            lifeSteal.Add(new LifeStealData { instanceID = attack.itemInstanceID });
                        if (killed)
                        {
                            Killed(victim.entity, stat, ref move, victim.position, attack.itemInstanceID, attack.killTrack);
                            if (isCrit) killByCrit++;
                        }
                        else
                        {
                            if (attack.hasProc && Inflict(entityManager, victim.entity, attack.procData, attack.itemInstanceID, ref random)) inflicted++;
                            if (Inflict(entityManager, victim.entity, attack.procData2, attack.itemInstanceID, ref random)) inflicted++;
                        }
                        entityManager.SetComponentData(victim.entity, stat);
                        entityManager.SetComponentData(victim.entity, move);
                    }

                    if (showDamageNumber)
                        DamageNumbers.Add(new DamageNumberData { damage = (uint)math.max(0f, math.floor(damage + 0.5f)), location = victim.position, direction = direction.xz, crit = isCrit, superCrit = isSuperCrit });
                    if (attack.hasProc && attack.procData.useProcHandler && random.NextFloat() < attack.procData.chance)
                    {
                        procPoints.Add(new ProcPoint
                        {
                            instanceID = attack.itemInstanceID, isCrit = isCrit, position = victim.position,
                            entityPosition = attackPos, direction = direction, enProc = attack.enProc, atkEn = attackEntity,
                            atkID = attack.id, cantDoMainProcEventHandler = attack.cantDoMainProcEventHandler, passThroughCount = passed
                        });
                    }

                    passed++;
                    attack.isHit = true;
                    if (!attack.alwayPassthrough && !(isCrit && attack.passthroughOnCrit) && --attack.passthroughCount < 0)
                    {
                        attack.discard = true;
                        break;
                    }
                }
                _passthrough[attackEntity] = passed;
                entityManager.SetComponentData(attackEntity, attack);
                if (attack.discard && attack.useDiscardAtk == false) ecb.DestroyEntity(attackEntity);
            }

            if (damageMap.Count() > 0) _characterActor.UpdateDamageStatistics(damageMap);
            if (hitCount > 0) _characterActor.UpdateHitStatistic(hitCount, lifeSteal);
            if (deaths.Length > 0)
            {
                _characterActor.AddExperienceBatch(deaths);
                _characterActor.UpdateKillStatistic(killCount, killTrack, killWithStatus, killByCrit);
                _spawnerManager.UpdateCounting(deaths);
            }
            if (procPoints.Length > 0) _characterActor.DispatchProcEffects(procPoints);
            if (inflicted > 0) _characterActor.UpdateStatusEffectInflictStatistic(inflicted);

            damageMap.Dispose();
            killCount.Dispose();
            killWithStatus.Dispose();
            killTrack.Dispose();
            deaths.Dispose();
            procPoints.Dispose();
            lifeSteal.Dispose();
        }
    }
}
