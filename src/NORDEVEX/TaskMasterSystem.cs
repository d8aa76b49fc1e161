/*
 * Collects job handles and completion callbacks from other systems. Late in the simulation group,
 * it completes all collected jobs and fires every registered callback once. OnUpdate clears the
 * event after firing, so each callback runs only once unless it is registered again.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    [AlwaysUpdateSystem]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateBefore(typeof(EndSimulationEntityCommandBufferSystem))]
    public class TaskMasterSystem : SystemBase
    {
        public event Action OnAllJobsComplete;
        private JobHandle m_ProducerHandle;

        void AddCallback(Action callback)
        {
        }

        public void AddJobHandleForProducer(JobHandle producerJob, Action CompleteAction)
        {
            // Combining merges every producer added this frame into one handle, so a single
            // Complete waits on all of them.
            m_ProducerHandle = JobHandle.CombineDependencies(m_ProducerHandle, producerJob);
            OnAllJobsComplete += CompleteAction;
        }
        public void AddUpdateCallback(Action callbackAction)
        {
            OnAllJobsComplete += callbackAction;
        }
        public void RemoveUpdateCallback(Action callbackAction)
        {
            OnAllJobsComplete -= callbackAction;
        }

        void CompleteAllJobs()
        {
            // Sync all the producer jobs
            m_ProducerHandle.Complete();
            // Resetting the handle stops the next frame from combining handles that are already
            // complete.
            m_ProducerHandle = default;
        }

        protected override void OnCreate()
        {
        }

        protected override void OnDestroy()
        {

            OnAllJobsComplete = null;
        }        
        protected override void OnUpdate()
        {
            CompleteAllJobs();
            var callbacks = OnAllJobsComplete;
            // Clearing the event before invoking means a callback that registers again lands in
            // the next update, not this one.
            OnAllJobsComplete = null;
            callbacks?.Invoke();
        }
    }
}
