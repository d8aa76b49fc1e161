/*
 * Chooses an attack target from the proximity provider's cached targets. Find calls fetch
 * candidates from NearestPriorityCachedTargets for a priority and distance band, may narrow them
 * to one priority tier, and pick one by AimingMode: through RGUtility.Pick, or by nearest,
 * farthest, or beyond a distance threshold. Every successful pick is stored as the last target,
 * and with the focus policy on, the next FindInitialTarget prefers the candidate nearest that
 * stored position. Each find call also copies its candidates into resultCache, which
 * FindCachedTarget draws from.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using VContainer;
using float2 = Unity.Mathematics.float2;
using float3 = Unity.Mathematics.float3;

namespace NORDEVEX
{
    public class TargetFinder
    {
        public AimingMode aimingMode;
        private IHeroPositionProvider _heroPositionProvider;
        /// <summary>
        /// Holds the candidates of the most recent find call; FindCachedTarget picks from it until
        /// the next find replaces it.
        /// </summary>
        private readonly List<CachedTarget> resultCache = new();
        private IProximityProvider _proximityProvider;
        /// <summary>
        /// Last returned target, or null; FindInitialTarget clears it when its focus search finds
        /// no candidates.
        /// </summary>
        private CachedTarget? _lastTarget;
        private bool _focusLastTarget;
        private bool _focusNearestPlayer;
        private GetTargetPolicyMode _policyMode;

        public TargetFinder(AimingMode aimingMode, IProximityProvider proximityProvider)
        {
            this.aimingMode = aimingMode;
            _proximityProvider = proximityProvider;
        }

        public void SetFocusPolicy(bool focusLastTarget)
        {
            _focusLastTarget = focusLastTarget;
        }

        public void SetFocusNearestPlayerChance(bool focusNearestPlayer)
        {
            _focusNearestPlayer = focusNearestPlayer;
        }

        public void SetModeGetTargetPolicy(GetTargetPolicyMode policyMode)
        {
            _policyMode = policyMode;
        }

        private float3 HeroPosition()
        {
            // Resolved from the shared container on first use and cached afterwards.
            _heroPositionProvider ??= CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            return _heroPositionProvider.TargetPosition3;
        }

        public CachedTarget? FindInitialTarget(int prioritySpotPriority, float minDistance, float maxDistance)
        {
            // In focus mode the new target is the candidate nearest the previous target's stored
            // position, not the hero. The stored value is a struct copy, so its position does not
            // follow the moving target.
            if (_focusLastTarget && _lastTarget.HasValue)
            {
                var list = GetListCachedTarget(prioritySpotPriority, minDistance, maxDistance);
                resultCache.Clear();
                if (list.Length > 0)
                {
                    foreach (var i in list)
                    {
                        resultCache.Add(i);
                    }

                    var result = FindNearest(list, _lastTarget.Value.position);
                    return SaveLastTarget(result);
                }
                // With no candidates, the focus is dropped and a normal search runs.
                _lastTarget = null;
            }
            return FindInitialTargetImpl(prioritySpotPriority, minDistance, maxDistance);
        }

        private CachedTarget? FindInitialTargetImpl(int prioritySpotPriority, float minDistance, float maxDistance)
        {
            var list = GetListCachedTarget(prioritySpotPriority, minDistance, maxDistance);
            resultCache.Clear();
            if (list.Length > 0)
            {
                foreach (var i in list)
                {
                    resultCache.Add(i);
                }

                // list[0] is the result for aiming modes the switch does not match.
                var result = list[0];
                switch(aimingMode)
                {
                    case AimingMode.Default:
                        result = RGUtility.Pick(list);
                        break;
                    case AimingMode.PreferFarthest:
                        var heroPos1 = HeroPosition();
                        return SaveLastTarget(FindFarthest(list, heroPos1));
                    case AimingMode.PreferFarthestApprox:
                        var heroPos2 = HeroPosition();
                        // Threshold example: minDistance 2 and maxDistance 10 give (2+10)*0.75 =
                        // 9.
                        return SaveLastTarget(FindFarthestApprox(list,heroPos2, (minDistance+maxDistance)*0.75f));
                    case AimingMode.PreferNearest:
                        var heroPos = HeroPosition();
                        // Without the nearest-player flag, PreferNearest behaves like Default.
                        if(_focusNearestPlayer)
                        {
                            return SaveLastTarget(FindNearest(list, heroPos));
                        }
                        else  result = RGUtility.Pick(list);
                        break;
                }
                return SaveLastTarget(result);
            }
            return null;
        }

        private NativeList<CachedTarget> GetListCachedTarget(int prioritySpotPriority, float minDistance, float maxDistance)
        {
            // Temp allocations are valid only for the current frame, so the returned lists are
            // used immediately.
            NativeList<CachedTarget> result = new NativeList<CachedTarget>(Allocator.Temp);
            NativeList<CachedTarget> priorityList = _proximityProvider.NearestPriorityCachedTargets(prioritySpotPriority, minDistance, maxDistance);

            // RandomPick keeps every priority; Default and any other mode keep only one priority
            // tier.
            switch (_policyMode)
            {
                case GetTargetPolicyMode.Default:
                    result = GetListCachedTargetHighestPriority(priorityList);
                    break;
                case GetTargetPolicyMode.RandomPick:
                    result.AddRange(priorityList);
                    break;
                default:
                    result = GetListCachedTargetHighestPriority(priorityList);
                    break;
            }
            return result;
        }

        private NativeList<CachedTarget> GetListCachedTargetHighestPriority(NativeList<CachedTarget> targetList)
        {
            // Sets one bit per distinct priority value. Priorities 1, 2, 1 give (2<<1)|(2<<2) =
            // 4|8 = 12, which is two bits, so filtering runs; a single priority or an empty list
            // returns the input unchanged.
            var bits = 0;
            for (int i = 0; i < targetList.Length; i++)
            {
                bits |= 2 << (int)targetList[i].priority;
            }
            if (math.countbits((uint)bits) <= 1)
            {
                return targetList;
            }

            NativeList<CachedTarget> newList = new NativeList<CachedTarget>(Allocator.Temp);
            if (targetList.Length > 0)
            {
                
                // Sorts in place with CachedTargetComparer, then keeps the leading run that shares
                // the first element's priority.
                targetList.Sort(new CachedTargetComparer());
                var highestEP = targetList[0].priority;
                for (int i = 0; i < targetList.Length; i++)
                {
                    if (targetList[i].priority != highestEP)
                    {
                        break;
                    }
                    CachedTarget target = targetList[i];
                    newList.Add(target);
                }
            }
            return newList;
        }

        private CachedTarget? SaveLastTarget(CachedTarget? target)
        {
            _lastTarget = target;
            return target;
        }

        public CachedTarget? FindNearTarget(int prioritySpotPriority, float minDistance, float maxDistance,
            Vector3 position, float withinAngleRadian)
        {
            // Unlike FindInitialTarget, this applies no priority-tier filtering and no focus
            // policy.
            var list = _proximityProvider.NearestPriorityCachedTargets(prioritySpotPriority, minDistance, maxDistance);
            resultCache.Clear();
            foreach (var i in list)
            {
                resultCache.Add(i);
            }

            if (list.Length > 0)
            {
                var heroPos = HeroPosition();
                // Returns the first candidate in provider order that passes
                // VectorKit.IsOutOfSight's check against position and withinAngleRadian, not the
                // closest one.
                foreach (var t in list)
                {
                    var direction = math.normalize(t.position - heroPos);
                    if (VectorKit.IsOutOfSight(heroPos, direction, position, withinAngleRadian) == false)
                    {
                        return SaveLastTarget(t);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Compares squared distances, which keeps the same order without square roots. Callers
        /// pass only non-empty lists; an empty one would return a default target at the origin
        /// rather than null.
        /// </summary>
        private CachedTarget? FindNearest(NativeList<CachedTarget> results, float3 position)
        {
            CachedTarget target = new CachedTarget()
            {
                position = float3.zero
            };
            float maxDistance = Single.MaxValue;

            foreach (var i in results)
            {
                var distSq = math.distancesq(i.position, position);
                if (distSq < maxDistance)
                {
                    maxDistance = distSq;
                    target = i;
                }
            }
            return target;
        }
        private CachedTarget? FindFarthest(NativeList<CachedTarget> results, float3 heroPos)
        {
            CachedTarget target = new CachedTarget()
            {
                position = float3.zero
            };
            // Starting at -1 makes the first candidate win even at distance 0.
            float maxDistance = -1f;

            foreach (var enemy in results)
            {
                var distSq = math.distancesq(enemy.position, heroPos);
                if (distSq > maxDistance)
                {
                    maxDistance = distSq;
                    target = enemy;
                }
            }
            return target;
        }

        /// <summary>
        /// Uses true distances because the threshold is in world units. With a threshold of 9,
        /// distances 4, 10 and 12 send 10 and 12 to RGUtility.Pick; distances 4 and 7 give no
        /// candidates, so the farthest (7) is returned.
        /// </summary>
        private CachedTarget? FindFarthestApprox(NativeList<CachedTarget> results, float3 heroPos, float distanceThreshold)
        {
            CachedTarget target = new CachedTarget()
            {
                position = float3.zero
            };
            float maxDistance = -1f;

            List<CachedTarget> distantCandidates = new();

            foreach (var enemy in results)
            {
                var distance = math.distance(enemy.position, heroPos);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    target = enemy;
                }

                if (distance > distanceThreshold)
                {
                    distantCandidates.Add(enemy);
                }
            }
            if(distantCandidates.Count > 0)
            {
                //if there's at least one candidate beyond the threshold pick one of them, otherwise just return the farthest
                return RGUtility.Pick(distantCandidates);
            }
            return target;
        }

        /// <summary>
        /// Returns a position from the last find's candidates, or defaultTarget when that call
        /// found none or no find has run yet.
        /// </summary>
        public Vector3 FindCachedTarget(Vector3 defaultTarget)
        {
            if (resultCache.Count > 0)
            {
                return RGUtility.Pick(resultCache).position;
            }
            return defaultTarget;
        }
    }
}
