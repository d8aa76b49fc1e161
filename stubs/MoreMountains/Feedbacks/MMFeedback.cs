// Stand-in for MoreMountains.Feedbacks.MMFeedback and the legacy feedbacks the game names (MMFeedbackScale, MMFeedbackSetActive): values kept; SetActive acts.
using System;
using System.Collections;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    /// <summary>
    /// Feedbacks run in one pass here: Initialization stores the owner and runs
    /// CustomInitialization at its position, Play runs CustomPlayFeedback at once or after
    /// Timing.InitialDelay through a coroutine, and Stop cancels that coroutine before
    /// CustomStopFeedback. Of the library's timing settings only the initial delay is kept.
    /// </summary>
    [Serializable]
    public class MMFeedbackTiming
    {
        public float InitialDelay;
    }

    public abstract class MMFeedback : MonoBehaviour
    {
        public bool Active = true;
        public string Label = "MMFeedback";
        public MMFeedbackTiming Timing = new MMFeedbackTiming();
        [field: NonSerialized] public GameObject Owner { get; set; }

        public virtual float FeedbackDuration { get => 0f; set { } }

        public virtual void Initialization(GameObject owner)
        {
            Owner = owner;
            CustomInitialization(owner.transform.position);
        }

        public virtual void Play(Vector3 position, float feedbacksIntensity = 1f)
        {
            if (!Active) return;
            if (Timing.InitialDelay > 0f && isActiveAndEnabled) StartCoroutine(PlayAfter(Timing.InitialDelay, position, feedbacksIntensity));
            else CustomPlayFeedback(position, feedbacksIntensity);
        }

        IEnumerator PlayAfter(float delay, Vector3 position, float feedbacksIntensity)
        {
            yield return new WaitForSeconds(delay);
            CustomPlayFeedback(position, feedbacksIntensity);
        }

        public virtual void Stop(Vector3 position, float feedbacksIntensity = 1f)
        {
            StopAllCoroutines();
            if (Active) CustomStopFeedback(position, feedbacksIntensity);
        }

        protected virtual void CustomInitialization(Vector3 position, float feedbacksIntensity = 1f) { }
        protected abstract void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1f);
        protected virtual void CustomStopFeedback(Vector3 position, float feedbacksIntensity = 1f) { }
    }

    // The scale animation is not drawn: it takes its duration only.
    public class MMFeedbackScale : MMFeedback
    {
        public enum Modes { Absolute, Additive, ToDestination }
        public Modes Mode = Modes.Absolute;
        public Transform AnimateScaleTarget;
        public float AnimateScaleDuration = 0.2f;
        public float RemapCurveOne = 2f;

        public override float FeedbackDuration { get => AnimateScaleDuration; set => AnimateScaleDuration = value; }

        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1f) { }
    }

    public class MMFeedbackSetActive : MMFeedback
    {
        public enum PossibleStates { Active, Inactive, Toggle }
        public GameObject TargetGameObject;
        public bool SetStateOnInit;
        public PossibleStates StateOnInit = PossibleStates.Inactive;
        public bool SetStateOnPlay;
        public PossibleStates StateOnPlay = PossibleStates.Inactive;
        public bool SetStateOnStop;
        public PossibleStates StateOnStop = PossibleStates.Inactive;

        protected override void CustomInitialization(Vector3 position, float feedbacksIntensity = 1f) { if (SetStateOnInit) Set(StateOnInit); }
        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1f) { if (SetStateOnPlay) Set(StateOnPlay); }
        protected override void CustomStopFeedback(Vector3 position, float feedbacksIntensity = 1f) { if (SetStateOnStop) Set(StateOnStop); }

        void Set(PossibleStates state)
        {
            if (TargetGameObject == null) return;
            TargetGameObject.SetActive(state == PossibleStates.Toggle ? !TargetGameObject.activeInHierarchy : state == PossibleStates.Active);
        }
    }
}
