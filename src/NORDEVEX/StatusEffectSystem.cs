using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Runs the status effects on units: each effect's duration counts down; burn and bleed deal
    /// their value as damage per second, adding it to the effect's accumulated value. An effect
    /// that runs out is removed; when it had an indicator, OnStopIndicator reports it (with the
    /// accumulated value) on the main thread after the update.
    /// Then the debuff domains (DebuffDomainComponent: the Feast ring's zone, the holy relic's) work on the live units
    /// within their radius, fully at the centre and fading to the edge (Interpolate) or evenly (Constant): SpeedMod
    /// slows them toward speedModMin, DamageTakenMod raises the damage they take by up to damageTakenModMax, and
    /// StatusEffect keeps the domain's debuffID on them while they stay. A unit's own speedMod and damageTakenMod
    /// come back when it leaves. The units in each domain are counted for ICharacterActor.UpdateDomainStatistics.
    /// </summary>
    [UpdateBefore(typeof(CastingSystem))]
    public partial class StatusEffectSystem : SystemBase, IDynamicResolveSystem
    {
        public event Action<StatusEffectCommand> OnStopIndicator;

        NativeList<StatusEffectCommand> _stopped;
        ICharacterActor _characterActor;
        // A unit's own speedMod and damageTakenMod while a domain changes them.
        readonly Dictionary<Entity, float2> _ownMods = new Dictionary<Entity, float2>();

        public void Resolve()
        {
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
        }

        public void UnResolve()
        {
            _characterActor = null;
        }

        protected override void OnCreate()
        {
            _stopped = new NativeList<StatusEffectCommand>(16, Allocator.Persistent);
        }

        protected override void OnDestroy()
        {
            _stopped.Dispose();
        }

        protected override void OnUpdate()
        {
            var deltaTime = UnityEngine.Time.deltaTime;
            _stopped.Clear();
            var stopped = _stopped;
            Entities.ForEach((Entity entity, ref UnitStatComponent stat, ref Translation translation) =>
            {
                if (!EntityManager.HasComponent<StatusEffectComponent>(entity)) return;
                var buffer = EntityManager.GetBuffer<StatusEffectComponent>(entity);
                for (var i = buffer.Length - 1; i >= 0; i--)
                {
                    var effect = buffer[i];
                    effect.duration -= deltaTime;
                    if (effect.statusID == StatusEffectID.Burn || effect.statusID == StatusEffectID.Bleed)
                    {
                        var damage = effect.value * deltaTime;
                        stat.health -= damage;
                        effect.accumulatedValue += damage;
                    }
                    if (effect.duration > 0f)
                    {
                        buffer[i] = effect;
                        continue;
                    }
                    if (effect.indicatorEntity != Entity.Null)
                    {
                        stopped.Add(new StatusEffectCommand
                        {
                            commandType = StatusEffectCommand.StatusEffectCommandID.StopIndicator,
                            statusID = effect.statusID,
                            entity = entity,
                            indicatorEntity = effect.indicatorEntity,
                            indicatorId = effect.indicatorId,
                            position = translation.Value,
                            value = effect.value,
                            isEnemy = effect.isEnemy,
                            accumulatedValue = effect.accumulatedValue,
                            instancedItemID = effect.currentInstancedItemID
                        });
                    }
                    buffer.RemoveAt(i);
                }
            }).WithoutBurst().Run();

            foreach (var command in _stopped) OnStopIndicator?.Invoke(command);

            var domains = new List<DebuffDomainComponent>();
            Entities.ForEach((ref DebuffDomainComponent domain) =>
            {
                if (domain.radius > 0f) domains.Add(domain);
            }).WithoutBurst().Run();
            if (domains.Count == 0 && _ownMods.Count == 0) return;
            var counts = new NativeArray<int>((int)DebuffDomainID.TotalCount, Allocator.Temp);
            var ownMods = _ownMods;
            Entities.ForEach((Entity entity, ref UnitStatComponent stat, ref UnitMoveComponent move, ref Translation translation) =>
            {
                if (move.die) return;
                float speed = 1f, damageTaken = 1f;
                var modded = false;
                foreach (var domain in domains)
                {
                    var distance = math.distance(domain.position.xz, translation.Value.xz);
                    if (distance > domain.radius) continue;
                    if ((int)domain.domainID < counts.Length) counts[(int)domain.domainID]++;
                    var strength = domain.speedModFunction == DebuffDomainFunction.Constant ? 1f : 1f - distance / domain.radius;
                    if ((domain.availableEffects & DebuffDomainEffectType.SpeedMod) != 0)
                    {
                        speed = math.min(speed, math.lerp(1f, domain.speedModMin, strength));
                        modded = true;
                    }
                    if ((domain.availableEffects & DebuffDomainEffectType.DamageTakenMod) != 0)
                    {
                        damageTaken = math.max(damageTaken, 1f + domain.damageTakenModMax * strength);
                        modded = true;
                    }
                    if ((domain.availableEffects & DebuffDomainEffectType.StatusEffect) != 0 && EntityManager.HasComponent<StatusEffectComponent>(entity))
                    {
                        var buffer = EntityManager.GetBuffer<StatusEffectComponent>(entity);
                        var i = 0;
                        while (i < buffer.Length && buffer[i].statusID != domain.debuffID) i++;
                        if (i == buffer.Length) buffer.Add(new StatusEffectComponent { statusID = domain.debuffID, isEnemy = true });
                        var effect = buffer[i];
                        effect.duration = math.max(effect.duration, deltaTime);
                        buffer[i] = effect;
                    }
                }
                if (!ownMods.TryGetValue(entity, out var own))
                {
                    if (!modded) return;
                    ownMods[entity] = own = new float2(move.speedMod, stat.damageTakenMod);
                }
                else if (!modded)
                {
                    (move.speedMod, stat.damageTakenMod) = (own.x, own.y);
                    ownMods.Remove(entity);
                    return;
                }
                move.speedMod = (own.x > 0f ? own.x : 1f) * speed;
                stat.damageTakenMod = (own.y > 0f ? own.y : 1f) * damageTaken;
            }).WithoutBurst().Run();
            foreach (var entity in new List<Entity>(_ownMods.Keys))
            {
                if (!EntityManager.Exists(entity)) _ownMods.Remove(entity);
            }
            if (domains.Count > 0) _characterActor?.UpdateDomainStatistics(counts);
            counts.Dispose();
        }
    }
}
