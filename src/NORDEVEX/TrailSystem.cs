/*
 * Advances each trail's Progress by the world-space distance its LocalToWorld moved since the last
 * frame, capped at progressMaximum. The first update only records the position and sets progress
 * to zero.
 */
using NORDEVEX.Rendering;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Burst;
using Unity.Transforms;

namespace NORDEVEX
{
    [UpdateAfter(typeof(LocalToParentSystem))]
    [UpdateInGroup(typeof(TransformSystemGroup))]
    public class TrailSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            Entities.ForEach((ref TrailComponent trail, ref Progress progress, ref LocalToWorld ltw) =>
            {
                if (!trail.initialized)
                {
                    progress.Value = 0f;
                    trail.prevPosition = ltw.Position;
                    trail.initialized = true;
                    return;
                }

                var distance = math.distance(trail.prevPosition, ltw.Position);
                // Example: moving from (0,0,0) to (3,4,0) gives a distance of 5; with
                // progressOverDistance 0.2, progress grows by 1 unless that would pass
                // progressMaximum.
                progress.Value = math.min(trail.progressMaximum, progress.Value + distance * trail.progressOverDistance);
                trail.prevPosition = ltw.Position;
            }).ScheduleParallel();
        }
    }
}
