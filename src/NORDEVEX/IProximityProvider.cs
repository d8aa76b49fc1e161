using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Query service for prioritised target positions around the hero or around a given point;
    /// returns NativeList results that the caller must dispose.
    /// </summary>
    public interface IProximityProvider
    {
        /// <summary>
        /// Returns a list of nearest priority targets within a specified range.
        /// </summary>
        /// <param name="priority">Target priority index to search for</param>
        /// <param name="minDistance">Minimum distance to search from</param>
        /// <param name="maxDistance">Maximum distance to search to</param>
        /// <param name="maxResults">Limits the number of results returned</param>
        /// <param name="allocatorType">Allocator to use when returning a copy of cached data</param>
        NativeList<float3> NearestPriorityTargets(int priority, float minDistance, float maxDistance, int maxResults = 0, Allocator allocatorType = Allocator.Temp);

        /// <summary>
        /// Same query as NearestPriorityTargets but returns CachedTarget entries; the returned list
        /// is owned by the caller, who disposes it with the allocator passed in.
        /// </summary>
        NativeList<CachedTarget> NearestPriorityCachedTargets(int priority, float minDistance, float maxDistance,
            int maxResults = 0,
            Allocator allocatorType = Allocator.Temp);

        /// <summary>
        /// Adds a proximity spot.
        /// </summary>
        void AddProximitySpot(Vector3 position, float radius, int priority, float maxCooldown);

        /// <summary>
        /// Nearest targets query centered around custom location.
        /// </summary>
        /// <param name="location">Position to query around</param>
        /// <param name="minRadius">Minimum distance from position to search for targets</param>
        /// <param name="radius">Maximum distance from position to search for targets</param>
        /// <param name="targetCount">Limit the number of targets to find</param>
        NativeList<Target> NearestTargetsAroundLocation(float3 location, float minRadius, float radius, int targetCount);
    }
}
