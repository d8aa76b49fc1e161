using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;

namespace NORDEVEX
{
    /// <summary>
    /// Runs the status effects on units: each effect's duration counts down; burn and bleed deal
    /// their value as damage per second, adding it to the effect's accumulated value. An effect
    /// that runs out is removed; when it had an indicator, OnStopIndicator reports it (with the
    /// accumulated value) on the main thread after the update.
    /// </summary>
    public partial class StatusEffectSystem : SystemBase
    {
        public event Action<StatusEffectCommand> OnStopIndicator;

        NativeList<StatusEffectCommand> _stopped;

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
        }
    }
}
