// Stand-in for MoreMountains.Feedbacks.MMFeedbacks (MoreMountains): a feedback player that plays its feedbacks and stays playing for their duration.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.Feedbacks
{
    /// <summary>
    /// PlayFeedbacks marks the player playing, fires OnPlay and plays each active feedback in list
    /// order, at once or after InitialDelay. Update then ends the play and fires OnComplete once
    /// TotalDuration has passed, while StopFeedbacks ends it without OnComplete. Initialization
    /// runs on Start or on the first play and hands each feedback the player's GameObject.
    /// </summary>
    [Serializable]
    public class MMFeedbacksEvents
    {
        public bool TriggerUnityEvents = true;
        public UnityEvent OnPlay = new UnityEvent();
        public UnityEvent OnComplete = new UnityEvent();
    }

    public class MMFeedbacks : MonoBehaviour
    {
        public List<MMFeedback> Feedbacks = new List<MMFeedback>();
        public float InitialDelay;
        public bool CanPlay = true;
        public bool AutoPlayOnStart, AutoPlayOnEnable;
        public MMFeedbacksEvents Events = new MMFeedbacksEvents();

        [field: NonSerialized] public bool IsPlaying { get; protected set; }
        [NonSerialized] protected bool initialized;
        [NonSerialized] float startTime;

        // The longest of the active feedbacks, from the player's start.
        public virtual float TotalDuration
        {
            get
            {
                float total = 0f;
                foreach (var f in Feedbacks)
                    if (f != null && f.Active) total = Mathf.Max(total, f.Timing.InitialDelay + f.FeedbackDuration);
                return InitialDelay + total;
            }
        }

        protected virtual void Start()
        {
            if (!initialized) Initialization();
            if (AutoPlayOnStart) PlayFeedbacks();
        }

        protected virtual void OnEnable()
        {
            if (AutoPlayOnEnable) PlayFeedbacks();
        }

        public virtual void Initialization(bool forceInitIfPlaying = false)
        {
            if (IsPlaying && !forceInitIfPlaying) return;
            initialized = true;
            IsPlaying = false;
            foreach (var f in Feedbacks) if (f != null) f.Initialization(gameObject);
        }

        public virtual void PlayFeedbacks()
        {
            if (!CanPlay || !isActiveAndEnabled) return;
            if (!initialized) Initialization();
            StopAllCoroutines();
            IsPlaying = true;
            startTime = Time.time;
            if (Events.TriggerUnityEvents) Events.OnPlay?.Invoke();
            if (InitialDelay > 0f) StartCoroutine(PlayAfter(InitialDelay));
            else PlayAll();
        }

        IEnumerator PlayAfter(float delay)
        {
            yield return new WaitForSeconds(delay);
            PlayAll();
        }

        protected virtual void PlayAll()
        {
            foreach (var f in Feedbacks)
                if (f != null && f.Active) f.Play(transform.position);
        }

        public virtual void StopFeedbacks()
        {
            StopAllCoroutines();
            foreach (var f in Feedbacks)
                if (f != null && f.Active) f.Stop(transform.position);
            IsPlaying = false;
        }

        // Complete once its total duration has passed, as MoreMountains checks it each frame.
        protected virtual void Update()
        {
            if (!IsPlaying || Time.time - startTime <= TotalDuration) return;
            IsPlaying = false;
            if (Events.TriggerUnityEvents) Events.OnComplete?.Invoke();
        }
    }
}
