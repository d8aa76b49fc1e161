// Stand-in for MoreMountains.Feedbacks.MMShaker (MoreMountains): shakes for its duration (or until stopped), moving nothing.
using System;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    /// <summary>
    /// Only times a shake: Shaking turns false and the component disables itself once ShakeDuration
    /// has passed, unless PermanentShake is set.
    /// </summary>
    public class MMShaker : MonoBehaviour
    {
        public float ShakeDuration = 0.2f;
        public bool PlayOnAwake;
        public bool PermanentShake;
        [NonSerialized] public bool Shaking;
        [NonSerialized] float shakeStartedTimestamp;

        // Like MoreMountains: a shaker is enabled only while it shakes.
        protected virtual void Awake()
        {
            Shaking = PlayOnAwake;
            shakeStartedTimestamp = Time.time;
            enabled = PlayOnAwake;
        }

        public virtual void StartShaking()
        {
            if (Shaking) return;
            enabled = true;
            shakeStartedTimestamp = Time.time;
            Shaking = true;
        }

        protected virtual void Update()
        {
            if (Shaking && !PermanentShake && Time.time - shakeStartedTimestamp > ShakeDuration) ShakeComplete();
        }

        public virtual void Stop()
        {
            Shaking = false;
            ShakeComplete();
        }

        protected virtual void ShakeComplete()
        {
            Shaking = false;
            enabled = false;
        }
    }
}
