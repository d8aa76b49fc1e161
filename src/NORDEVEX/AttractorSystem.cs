using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Pickups (AttractorComponent): one within its attract distance of the hero, or told to by
    /// AttractAll, is attracted and flies to the hero at its speed; on reaching the hero it is
    /// collected (experience, gold, health or meta currency by its bonus) and destroyed. Does
    /// nothing until Resolve has run.
    /// </summary>
    public partial class AttractorSystem : SystemBase, IDynamicResolveSystem
    {
        const float CollectDistance = 0.5f;
        const float DefaultSpeed = 12f;

        IHeroPositionProvider _positionProvider;
        ICharacterActor _characterActor;
        bool _resolved;
        bool _attractAll;
        readonly List<(Entity entity, AttractorComponent attractor)> _collected = new List<(Entity, AttractorComponent)>();

        public void UnResolve()
        {
            _resolved = false;
        }

        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _resolved = true;
        }

        /// <summary>
        /// Every pickup on the map starts flying to the hero on the next update.
        /// </summary>
        public void AttractAll()
        {
            _attractAll = true;
        }

        protected override void OnUpdate()
        {
            if (!_resolved) return;
            var deltaTime = UnityEngine.Time.deltaTime;
            var heroPos = _positionProvider.TargetPosition3;
            var attractAll = _attractAll;
            _attractAll = false;
            _collected.Clear();
            var collected = _collected;
            Entities.ForEach((Entity entity, ref AttractorComponent attractor, ref Translation translation) =>
            {
                var distance = math.distance(translation.Value.xz, heroPos.xz);
                if (attractAll || distance <= attractor.attractDistance) attractor.attracted = true;
                if (!attractor.attracted) return;
                if (distance <= CollectDistance)
                {
                    collected.Add((entity, attractor));
                    return;
                }
                var speed = attractor.speed > 0f ? attractor.speed : DefaultSpeed;
                var target = new float3(heroPos.x, translation.Value.y, heroPos.z);
                translation.Value += math.normalizesafe(target - translation.Value) * math.min(speed * deltaTime, distance);
            }).WithoutBurst().Run();

            foreach (var (entity, attractor) in _collected)
            {
                switch (attractor.attractorType)
                {
                    case AttractorType.Experience:
                        _characterActor.AddExperience(attractor.bonus);
                        break;
                    case AttractorType.Gold:
                        _characterActor.AddGold((int)math.floor(attractor.bonus + 0.5f));
                        break;
                    case AttractorType.Healthpoint:
                        _characterActor.RestoreHealthpoint(attractor.bonus, true, true, HealthRestorationSource.Pickup);
                        break;
                    case AttractorType.MetaCurrency1:
                        _characterActor.AddMetaCurrency((int)math.floor(attractor.bonus + 0.5f), true);
                        break;
                }
                EntityManager.DestroyEntity(entity);
            }
        }
    }
}
