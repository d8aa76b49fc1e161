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
    /// Target lists for the hero's weapons. Each frame it caches every live, targetable enemy and
    /// every breakable prop that can still be hit, with its EntityPriority, and ages the priority
    /// spots. Queries are static and answer from that cache. A target inside a live priority spot
    /// is only offered to queries whose priority reaches the spot's priority. Does nothing until
    /// Resolve has run.
    /// </summary>
    [UpdateAfter(typeof(SeekTargetSystem))]
    public partial class ProximitySystem : SystemBase, IDynamicResolveSystem
    {
        static readonly List<CachedTarget> _targets = new List<CachedTarget>();
        static readonly List<PrioritySpot> _spots = new List<PrioritySpot>();
        static float3 _heroPosition;

        IHeroPositionProvider _positionProvider;
        bool _resolved;

        public void UnResolve()
        {
            _resolved = false;
        }

        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _resolved = true;
        }

        protected override void OnCreate()
        {
            _targets.Clear();
            _spots.Clear();
        }

        protected override void OnDestroy()
        {
            _targets.Clear();
            _spots.Clear();
        }

        protected override void OnUpdate()
        {
            if (!_resolved) return;
            _heroPosition = _positionProvider.TargetPosition3;
            var deltaTime = UnityEngine.Time.deltaTime;
            for (var i = _spots.Count - 1; i >= 0; i--)
            {
                var spot = _spots[i];
                spot.life -= deltaTime;
                if (spot.life <= 0f) _spots.RemoveAt(i);
                else _spots[i] = spot;
            }

            _targets.Clear();
            var targets = _targets;
            Entities.ForEach((Entity entity, ref UnitMoveComponent move, ref UnitStatComponent stat, ref Translation translation) =>
            {
                if (move.die || move.untargetable || stat.health <= 0f) return;
                var priority = move.isBoss || stat.isBoss ? EntityPriority.Boss
                    : move.isElite ? EntityPriority.Elite : EntityPriority.Enemies;
                targets.Add(new CachedTarget { entity = entity, position = translation.Value, priority = priority });
            }).WithoutBurst().Run();
            Entities.ForEach((Entity entity, ref BreakablePropComponent prop, ref Translation translation) =>
            {
                if (!prop.CanCastAttack) return;
                targets.Add(new CachedTarget
                {
                    entity = entity, position = translation.Value,
                    priority = prop.isChest ? EntityPriority.Chest : EntityPriority.Breakable
                });
            }).WithoutBurst().Run();
        }

        public static void AddPrioritySpot(PrioritySpot spot)
        {
            _spots.Add(spot);
        }

        static bool IsReserved(float3 position, int priority)
        {
            foreach (var spot in _spots)
            {
                if (spot.priority > priority && math.distance(spot.center.xz, position.xz) <= spot.radius) return true;
            }
            return false;
        }

        /// <summary>
        /// Targets between minDistance and maxDistance of the hero that pass the filter, ordered by
        /// EntityPriority then by distance; at most maxResults of them (0: all).
        /// </summary>
        public static NativeList<CachedTarget> NearestPriorityCachedTargets(int priority, float minDistance,
            float maxDistance, Func<float3, bool> filter = null, int maxResults = 0,
            Allocator allocatorType = Allocator.Temp)
        {
            var found = new List<(CachedTarget target, float distance)>();
            foreach (var target in _targets)
            {
                var distance = math.distance(_heroPosition.xz, target.position.xz);
                if (distance < minDistance || distance > maxDistance) continue;
                if (IsReserved(target.position, priority)) continue;
                if (filter != null && !filter(target.position)) continue;
                found.Add((target, distance));
            }
            found.Sort((a, b) => a.target.priority != b.target.priority
                ? ((int)a.target.priority).CompareTo((int)b.target.priority)
                : a.distance.CompareTo(b.distance));
            var count = maxResults > 0 ? math.min(maxResults, found.Count) : found.Count;
            var result = new NativeList<CachedTarget>(math.max(count, 1), allocatorType);
            for (var i = 0; i < count; i++) result.Add(found[i].target);
            return result;
        }

        public static NativeList<float3> NearestPriorityTargets(int priority, float minDistance, float maxDistance,
            Func<float3, bool> filter = null, int maxResults = 0, Allocator allocatorType = Allocator.Temp)
        {
            var cached = NearestPriorityCachedTargets(priority, minDistance, maxDistance, filter, maxResults, Allocator.Temp);
            var result = new NativeList<float3>(math.max(cached.Length, 1), allocatorType);
            foreach (var target in cached) result.Add(target.position);
            cached.Dispose();
            return result;
        }

        /// <summary>
        /// Up to count targets between minRadius and radius of position, in an order shuffled by
        /// seed. With distinct each target comes at most once; otherwise picks are independent and
        /// may repeat, so count picks are returned whenever one target is in range.
        /// </summary>
        public static NativeList<Target> GetRandomTargets(uint seed, float3 position, float minRadius, float radius,
            int count, bool distinct = false)
        {
            var inRange = new List<Target>();
            foreach (var target in _targets)
            {
                var distance = math.distance(position.xz, target.position.xz);
                if (distance >= minRadius && distance <= radius) inRange.Add(new Target(target.position, target.entity));
            }
            var random = new Unity.Mathematics.Random(seed == 0 ? 1u : seed);
            var result = new NativeList<Target>(math.max(count, 1), Allocator.Temp);
            if (inRange.Count == 0) return result;
            if (distinct)
            {
                for (var i = 0; i < inRange.Count && result.Length < count; i++)
                {
                    var j = random.NextInt(i, inRange.Count);
                    (inRange[i], inRange[j]) = (inRange[j], inRange[i]);
                    result.Add(inRange[i]);
                }
            }
            else
            {
                for (var i = 0; i < count; i++) result.Add(inRange[random.NextInt(inRange.Count)]);
            }
            return result;
        }
    }
}
