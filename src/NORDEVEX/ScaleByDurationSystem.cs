/*
 * Drives per-entity scale animations for entities with ScaleUpDownComponent by advancing each
 * entity's timer in a parallel job every frame and writing the result to NonUniformScale. Three
 * patterns are handled. One is a three-phase sequence that can loop. Another is an endless pulse
 * whose cycle keeps shortening. The third is a countdown that scales the starting scale by a
 * clamped fraction. When the three-phase sequence finishes its first phase, the job appends the
 * entity to a shared persistent list. HandleOnComplete, passed to TaskMasterSystem together with
 * the job handle, then gives each listed entity to the breakable-prop manager and empties the
 * list.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;
using Unity.Transforms;
using VContainer;

namespace NORDEVEX
{
    public partial class ScaleByDurationSystem : SystemBase, IDynamicResolveSystem
    {
        /// <summary>
        /// Obtained in OnCreate; at the end of each OnUpdate it receives the job handle and the
        /// completion callback.
        /// </summary>
        private TaskMasterSystem _taskMasterSystem;
        private IBreakablePropManager _breakablePropManager;
        /// <summary>
        /// Entities collected by the job for AddForce. The list is persistent so it survives from
        /// the job into HandleOnComplete, and its capacity is only ever grown.
        /// </summary>
        private NativeList<Entity> _entityBuffer;
        /// <summary>
        /// Set by Resolve and cleared by UnResolve.
        /// </summary>
        private bool _resolved = false;

        public void UnResolve()
        {
            _resolved = false;
        }

        public void Resolve()
        {
            // Fetched from the shared container rather than in OnCreate; HandleOnComplete calls
            // this manager, so Resolve has to run first.
            _breakablePropManager = CoreLifetimeScope.SharedContainer.Resolve<IBreakablePropManager>();
            _resolved = true;
        }

        protected override void OnCreate()
        {
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            // Starts with capacity zero; OnUpdate raises the capacity before any job writes to it.
            _entityBuffer = new NativeList<Entity>(0, Allocator.Persistent);
        }

        protected override void OnDestroy()
        {
            // Allocated with Allocator.Persistent, so it has to be freed explicitly here.
            _entityBuffer.Dispose();
        }

        protected override void OnUpdate()
        {
            var deltaTime = Time.DeltaTime;
            var query = GetEntityQuery(typeof(ScaleUpDownComponent));
            var count = query.CalculateEntityCount();
            // AddNoResize cannot grow the list inside the job, so capacity is raised to the number
            // of matching entities first. Each entity appends itself at most once per run, so this
            // bound holds whenever the list was emptied since the last run. For example, 40
            // entities against a capacity of 32 raise the capacity to 40.
            if (count > _entityBuffer.Capacity)
            {
                _entityBuffer.Capacity = count;
            }

            // The parallel writer lets every job thread append to the shared list.
            var entityBuffer = _entityBuffer.AsParallelWriter();
            Entities.WithAll<ScaleUpDownComponent, Translation, Rotation, NonUniformScale>().ForEach((
                Entity entity,
                ref ScaleUpDownComponent scaleData,
                ref Translation trans,
                ref Rotation rots,
                ref NonUniformScale scale) =>
            {
                // The ScaleUp pattern clears canScale when a non-looping sequence ends, and
                // ScaleSize clears it when its countdown runs out.
                if (!scaleData.canScale)
                {
                    return;
                }

                switch (scaleData.scalePattern)
                {
                    case ScalePattern.ScaleUp:
                    {
                        scaleData.currentTime += deltaTime;
                        // Fraction of the current phase elapsed. With duration 2 and deltaTime
                        // 0.5, the first frame gives 0.25, a quarter of the way from start to
                        // target.
                        var value = scaleData.currentTime / scaleData.duration;
                        var x = scaleData.startScaleValue.x;
                        var y = scaleData.startScaleValue.y;
                        var z = scaleData.startScaleValue.z;

                        // Phases run scaleUp, then scaleDown, then boolParameter. A phase ends on
                        // the first frame value exceeds 1. With duration 1 and steps of 0.25, the
                        // frame at 1.0 lerps exactly to the target, and the frame at 1.25 switches
                        // phase without writing the scale.
                        if (scaleData.scaleUp)
                        {
                            if (value > 1)
                            {
                                // The next phase starts from the scale actually reached and heads
                                // for the old additionParameter, while the old target is parked in
                                // additionParameter.
                                scaleData.scaleUp = false;
                                scaleData.scaleDown = true;
                                scaleData.boolParameter = false;
                                scaleData.currentTime = 0;
                                (scaleData.additionParameter, scaleData.targetScaleValue, scaleData.startScaleValue) = (
                                    scaleData.targetScaleValue, scaleData.additionParameter, scale.Value);

                                // Recorded so that HandleOnComplete calls AddForce for this entity
                                // once the job is done; only the end of this first phase does
                                // this.
                                entityBuffer.AddNoResize(entity);
                                return;
                            }
                        }
                        else if (scaleData.scaleDown)
                        {
                            if (value > 1)
                            {
                                scaleData.scaleUp = false;
                                scaleData.scaleDown = false;
                                scaleData.boolParameter = true;
                                // The third phase heads from the current scale to scaleValueTemp,
                                // while the old additionParameter moves into scaleValueTemp and
                                // the old target into additionParameter.
                                scaleData.currentTime = 0;
                                (scaleData.additionParameter, scaleData.targetScaleValue, scaleData.startScaleValue,
                                        scaleData.scaleValueTemp) =
                                    (scaleData.targetScaleValue, scaleData.scaleValueTemp, scale.Value,
                                        scaleData.additionParameter);

                                return;
                            }
                        }
                        else if (scaleData.boolParameter)
                        {
                            if (value > 1)
                            {
                                // With loop set the sequence restarts at scaleUp; without it
                                // canScale is cleared and the entity stops updating.
                                scaleData.scaleUp = scaleData.loop;
                                scaleData.scaleDown = false;
                                scaleData.boolParameter = false;
                                scaleData.canScale = scaleData.loop;
                                // The stored values rotate again: the old scaleValueTemp becomes
                                // the target, the old target goes back to scaleValueTemp, and the
                                // start is the current scale.
                                scaleData.currentTime = 0;
                                (scaleData.targetScaleValue, scaleData.startScaleValue, scaleData.scaleValueTemp) =
                                    (scaleData.scaleValueTemp, scale.Value, scaleData.targetScaleValue);
                                return;
                            }
                        }

                        // Each axis is interpolated separately between start and target by the
                        // phase fraction.
                        x = math.lerp(scaleData.startScaleValue.x, scaleData.targetScaleValue.x, value);
                        y = math.lerp(scaleData.startScaleValue.y, scaleData.targetScaleValue.y, value);
                        z = math.lerp(scaleData.startScaleValue.z, scaleData.targetScaleValue.z, value);

                        scale.Value = new float3(x, y, z);
                        return;
                    }
                    case ScalePattern.Pulse:
                    {
                        scaleData.currentTime += deltaTime;
                        var value = scaleData.currentTime / scaleData.duration;
                        var x = scaleData.startScaleValue.x;
                        var y = scaleData.startScaleValue.y;
                        var z = scaleData.startScaleValue.z;

                        // Pulse alternates only between scaleUp and scaleDown and never clears
                        // canScale, so it keeps running as long as the component is left
                        // unchanged.
                        if (scaleData.scaleUp)
                        {
                            if (value > 1)
                            {
                                // Target and additionParameter swap every half-cycle, so the scale
                                // bounces between these two values, always starting from the scale
                                // actually reached.
                                scaleData.scaleUp = false;
                                scaleData.scaleDown = true;
                                scaleData.currentTime = 0;
                                (scaleData.additionParameter, scaleData.targetScaleValue, scaleData.startScaleValue) = (
                                    scaleData.targetScaleValue, scaleData.additionParameter, scale.Value);


                                return;
                            }
                        }
                        else if (scaleData.scaleDown)
                        {
                            if (value > 1)
                            {
                                scaleData.scaleUp = true;
                                scaleData.scaleDown = false;
                                scaleData.currentTime = 0;
                                (scaleData.additionParameter, scaleData.targetScaleValue, scaleData.startScaleValue) = (
                                    scaleData.targetScaleValue, scaleData.additionParameter, scale.Value);

                                // Each full grow-and-shrink cycle shortens the duration by 0.01 s,
                                // so the pulse speeds up. The step is skipped when it would bring
                                // duration to zero or below, so value stays a 0..1 fraction.
                                if (scaleData.duration > 0.01f)
                                {
                                    scaleData.duration -= 0.01f;
                                }

                                return;
                            }
                        }

                        x = math.lerp(scaleData.startScaleValue.x, scaleData.targetScaleValue.x, value);
                        y = math.lerp(scaleData.startScaleValue.y, scaleData.targetScaleValue.y, value);
                        z = math.lerp(scaleData.startScaleValue.z, scaleData.targetScaleValue.z, value);

                        scale.Value = new float3(x, y, z);
                        return;
                    }
                    case ScalePattern.ScaleSize:
                    {
                        // currentTime counts down here. Once it is at or below zero, canScale is
                        // cleared, but the scale is still written once more this frame.
                        if (scaleData.currentTime > 0)
                        {
                            scaleData.currentTime -= deltaTime;
                        }
                        else
                        {
                            scaleData.canScale = false;
                        }

                        var value = 0.0f;
                        if (scaleData.scaleUp)
                        {
                            // Grows toward 1 as the countdown runs: durationScaleUp 2 and
                            // currentTime 0.5 give 0.75.
                            value = 1 - scaleData.currentTime / scaleData.durationScaleUp;
                        }

                        // Checked after scaleUp, so when both flags are set this one decides the
                        // value. With neither flag set the value stays 0 and the scale becomes
                        // zero.
                        if (scaleData.scaleDown)
                        {
                            // Shrinks toward 0 as the countdown runs: currentTime 1 of
                            // durationScaleDown 4 gives 0.25.
                            value = (scaleData.currentTime) / scaleData.durationScaleDown;
                        }

                        // Clamping covers a countdown that steps past zero or starts above its
                        // duration. For example, currentTime 0.1 minus deltaTime 0.3 gives -0.2,
                        // which makes a scaleUp value of 1.2, clamped to 1.
                        value = math.clamp(value, 0.0f, 1.0f);
                        // The stored starting scale is multiplied uniformly by the fraction.
                        scale.Value = (scaleData.startScaleValue) * value;
                        break;
                    }
                }
            }).ScheduleParallel();

            // HandleOnComplete reads the list this job writes, so it relies on running only after
            // Dependency has completed.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleOnComplete);
        }

        private void HandleOnComplete()
        {
            if (_entityBuffer.Length > 0)
            {
                foreach (var entity in _entityBuffer)
                {
                    // Each entity that finished its first ScaleUp phase in this run gets a force
                    // applied by the breakable-prop manager.
                    _breakablePropManager.AddForce(entity);
                }

                // Clearing after the loop keeps the same entities from being passed to AddForce
                // again on a later frame.
                _entityBuffer.Clear();
            }
        }
    }
}
