// Stand-in for MoreMountains.Feedbacks.MMF_Player and MMF_Feedback (MoreMountains): a player that stays playing for its feedbacks' duration.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    // The concrete MMF feedbacks are not stood in for: 'duration' stands for their own duration fields.
    [Serializable]
    public class MMF_Feedback
    {
        public bool Active = true;
        public string Label = "MMF_Feedback";
        public MMFeedbackTiming Timing = new MMFeedbackTiming();
        public float duration;

        public virtual float FeedbackDuration { get => duration; set => duration = value; }
    }

    public class MMF_Player : MMFeedbacks
    {
        public List<MMF_Feedback> FeedbacksList = new List<MMF_Feedback>();

        public override float TotalDuration
        {
            get
            {
                float total = 0f;
                foreach (var f in FeedbacksList)
                    if (f != null && f.Active) total = Mathf.Max(total, f.Timing.InitialDelay + f.FeedbackDuration);
                return InitialDelay + total;
            }
        }

        public override void Initialization(bool forceInitIfPlaying = false)
        {
            if (IsPlaying && !forceInitIfPlaying) return;
            initialized = true;
            IsPlaying = false;
        }

        public virtual void RefreshCache() { }

        protected override void PlayAll() { }

        public override void StopFeedbacks()
        {
            StopAllCoroutines();
            IsPlaying = false;
        }
    }
}
