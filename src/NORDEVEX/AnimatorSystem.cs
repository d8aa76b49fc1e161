using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Frame animation state machine of the units: a triggered state starts at its first frame,
    /// frames advance at the state's playback speed, and at its last frame the state moves on to
    /// its next state. Also bakes each enemy's animation states into a shared blob.
    /// </summary>
    public partial class AnimatorSystem : SystemBase
    {
        const float FramesPerSecond = 30f;
        readonly Dictionary<EnemyID, BlobAssetReference<AnimationDataDesc>> _descriptions =
            new Dictionary<EnemyID, BlobAssetReference<AnimationDataDesc>>();
        EnemyManifest _manifest;

        /// <summary>
        /// The enemy's states as a blob, built once per enemy and shared afterwards. An enemy
        /// without animation data gets an empty description.
        /// </summary>
        public BlobAssetReference<AnimationDataDesc> GetAnimationDataDescription(EnemyID enemyID)
        {
            if (_descriptions.TryGetValue(enemyID, out var description)) return description;
            if (_manifest == null) _manifest = Resources.Load<EnemyManifest>("Manifests/EnemyDataManifest");
            var animationData = _manifest != null ? _manifest.GetData(enemyID)?.animationData : null;

            var builder = new BlobBuilder(Allocator.Temp);
            ref var root = ref builder.ConstructRoot<AnimationDataDesc>();
            var count = animationData?.states?.Count ?? 0;
            root.initialState = animationData?.initialState ?? AnimStateID.Idle;
            var states = builder.Allocate(ref root.states, count);
            for (var i = 0; i < count; i++) states[i] = animationData.states[i];
            description = builder.CreateBlobAssetReference<AnimationDataDesc>(Allocator.Persistent);
            builder.Dispose();
            _descriptions[enemyID] = description;
            return description;
        }

        protected override void OnDestroy()
        {
            foreach (var description in _descriptions.Values) description.Dispose();
            _descriptions.Clear();
        }

        protected override void OnUpdate()
        {
            var deltaTime = UnityEngine.Time.deltaTime;
            Entities.ForEach((ref AnimatorComponent animator, ref AnimationDataComponent animationData, ref DisplayFrame displayFrame) =>
            {
                if (animator.discard || !animationData.animationDataRef.IsCreated) return;
                ref var desc = ref animationData.animationDataRef.Value;
                if (!animator.init)
                {
                    animator.init = true;
                    animator.isTriggering = true;
                    animator.triggerState = animator.overrideInitialState ? animator.initialState : desc.initialState;
                }

                if (animator.isTriggering)
                {
                    animator.isTriggering = false;
                    var index = desc.GetStateIndex(animator.triggerState);
                    if (index < 0) return;
                    ref var state = ref desc.states[index];
                    animator.currentState = state.stateID;
                    animator.nextState = state.nextStateID;
                    displayFrame.Value = state.frameStart;
                    return;
                }

                var current = desc.GetStateIndex(animator.currentState);
                if (current < 0) return;
                ref var info = ref desc.states[current];
                displayFrame.Value += deltaTime * FramesPerSecond * info.playbackSpeed;
                if (displayFrame.Value < info.frameEnd) return;
                var next = desc.GetStateIndex(animator.nextState);
                if (next < 0)
                {
                    // A state without a next state loops.
                    displayFrame.Value = info.frameStart;
                    return;
                }
                ref var nextInfo = ref desc.states[next];
                animator.currentState = nextInfo.stateID;
                animator.nextState = nextInfo.nextStateID;
                displayFrame.Value = nextInfo.frameStart;
            }).ScheduleParallel();
        }
    }
}
