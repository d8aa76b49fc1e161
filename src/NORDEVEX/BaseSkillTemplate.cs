/*
 * Serializable animation settings for skills: a clip with a speed modifier, and a set holding an
 * activate clip, optional hold and finish clips, and a normalized trigger point within the
 * activate clip.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct AnimWithSpeedModifier
    {
        public AnimationClip clip;
        public float speedMod;

        /// <summary>
        /// Speed that fits the scaled clip into duration; for example clip 2s, speedMod 0.5,
        /// trigger 0.5 and duration 1 give 1.5 * (0.5 * 2 / 1) = 1.5. Trigger or duration at or
        /// below Epsilon count as 1.
        /// </summary>
        public float CalculateSpeed(float duration, float triggerEventTime)
        {
            var scaleRatio = triggerEventTime <= Mathf.Epsilon ? 1 : triggerEventTime;
            var durationCacheClip = duration <= Mathf.Epsilon ? 1 : duration;
            return (1 + speedMod) * ((scaleRatio * clip.length) / (durationCacheClip));
        }
        
        public float CalculateSpeed()
        {
            return (1 + speedMod);
        }
    }

    [Serializable]
    public class ActionAnimConfigCombine
    {
        [Range(0f, 1f)] public float triggerEventTime;
        public AnimWithSpeedModifier activate;
        public bool hasHold = false;
        public AnimWithSpeedModifier hold;
        public bool hasFinish = false;
        public AnimWithSpeedModifier finish;

        /// <summary>
        /// Seconds until the trigger point when the activate clip plays at its modified speed; for
        /// example 0.5 * 2s / 1.5 is about 0.67s.
        /// </summary>
        public float GetTriggerEventDuration() => triggerEventTime * activate.clip.length / (1 + activate.speedMod);
    }
}
