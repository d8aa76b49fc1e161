/*
 * Plays a hand's sweep and slam attacks through an Animator. Each attack has four phases:
 * anticipation, strike, end and blendback. Each trigger method starts one phase. Each
 * SetMultiplier method takes a requested phase duration, divides it by the sequence time scale to
 * get real time, and writes an Animator float. That float is the clip's authored length divided by
 * that real time, so the clip fills the window. Sweep and slam use the same math on separate
 * fields and separate parameters.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    public class BuilderHandController : MonoBehaviour
    {
        /// <summary>
        /// Parameter hashes are computed once for the type, so each call sets triggers and floats
        /// by int id instead of hashing a string.
        /// </summary>
        private static readonly int Idle = Animator.StringToHash("Idle");

        private static readonly int AnticipateSweep =
            Animator.StringToHash("AnticipateSweep");

        private static readonly int Sweep = Animator.StringToHash("Sweep");

        private static readonly int SweepBlendback =
            Animator.StringToHash("SweepBlendback");

        private static readonly int MultiplierAnticipateSweep =
            Animator.StringToHash("MultiplierAnticipateSweep");

        private static readonly int MultiplierSweep =
            Animator.StringToHash("MultiplierSweep");

        private static readonly int MultiplierEndSweep =
            Animator.StringToHash("MultiplierEndSweep");

        private static readonly int MultiplierSweepBlendback =
            Animator.StringToHash("MultiplierSweepBlendback");


        private static readonly int AnticipateSlam =
            Animator.StringToHash("AnticipateSlam");

        private static readonly int Slam = Animator.StringToHash("Slam");

        private static readonly int SlamBlendback =
            Animator.StringToHash("SlamBlendback");

        private static readonly int MultiplierAnticipateSlam =
            Animator.StringToHash("MultiplierAnticipateSlam");

        private static readonly int MultiplierSlam =
            Animator.StringToHash("MultiplierSlam");

        private static readonly int MultiplierEndSlam =
            Animator.StringToHash("MultiplierEndSlam");

        private static readonly int MultiplierSlamBlendback =
            Animator.StringToHash("MultiplierSlamBlendback");

        [SerializeField] private Animator _animator;
        [SerializeField] private Renderer _renderer;

        /// <summary>
        /// Authored clip length in seconds. It is the numerator of the matching speed multiplier,
        /// so it must match the clip for the fit to hold.
        /// </summary>
        [SerializeField]
        private float anticipateSweepDuration = -1f;

        [SerializeField]
        private float sweepDuration = -1f;

        [SerializeField]
        private float endSweepDuration = -1f;

        [SerializeField]
        private float blendbackSweepDuration = -1f;

        [SerializeField]
        private float anticipateSlamDuration = -1f;

        [SerializeField]
        private float slamDuration = -1f;

        [SerializeField]
        private float endSlamDuration = -1f;

        [SerializeField]
        private float blendbackSlamDuration = -1f;

        /// <summary>
        /// Extra factor applied only to the slam anticipation multiplier, after the duration fit.
        /// </summary>
        [SerializeField]
        private float anticipateSlamScale = 1f;

        /// <summary>
        /// Fraction of the sweep window given to the strike clip; the end clip gets the rest. At 0
        /// or 1 (both allowed by the range) one of the two multipliers divides by zero and becomes
        /// infinite.
        /// </summary>
        [SerializeField] [Range(0f, 1f)]
        private float sweepAttackTimingNormialze = 0.7f;

        /// <summary>
        /// Speed-up applied after fitting, so the end clip finishes before its window closes. At 2
        /// it takes half the window.
        /// </summary>
        [SerializeField] [Range(1f, 10f)]
        private float scaleSpeedEndSweep = 1f;

        [SerializeField] [Range(1f, 10f)]
        private float scaleSpeedSweepBlendback = 2f;

        [SerializeField] [Range(0f, 1f)]
        private float slamAttackTimingNormialze = 0.7f;

        [SerializeField] [Range(1f, 10f)]
        private float scaleSpeedEndSlam = 1f;

        [SerializeField] [Range(1f, 10f)]
        private float scaleSpeedSlamBlendback = 2f;

        public Renderer Renderer { get { return this._renderer; } }


        public void SetIdle()
        {
            this._animator.SetTrigger(Idle);
        }

        public void SetAnticipateSweep()
        {
            this._animator.SetTrigger(AnticipateSweep);
        }

        public void SetMultiplierAnticipateSweep(float duration,
            float sequenceTimeScale)
        {
            // Example: duration 0.5 and sequenceTimeScale 2 give animationDuration 0.25. A 0.5 s
            // clip then gets multiplier 2 and plays twice as fast. A zero duration gives an
            // infinite multiplier.
            float animationDuration = duration / sequenceTimeScale;
            float multiplier = this.anticipateSweepDuration / animationDuration;
            this._animator.SetFloat(MultiplierAnticipateSweep, multiplier);
        }

        public void SetSweep()
        {
            this._animator.SetTrigger(Sweep);
        }

        public void SetMultiplierSweep(float duration, float sequenceTimeScale)
        {
            // Example: duration 1, scale 1, timing 0.7, sweepDuration 0.7, endSweepDuration 0.6.
            // The strike multiplier is 0.7/0.7 = 1. The end multiplier is 0.6/0.3 = 2, times
            // scaleSpeedEndSweep.
            float animationDuration = duration / sequenceTimeScale;
            float sweepMultiplier = this.sweepDuration /
                                    (animationDuration * this.sweepAttackTimingNormialze);
            float endSweepMultiplier = this.endSweepDuration / (animationDuration *
                (1f - this.sweepAttackTimingNormialze));
            this._animator.SetFloat(MultiplierSweep, sweepMultiplier);
            this._animator.SetFloat(MultiplierEndSweep,
                endSweepMultiplier * this.scaleSpeedEndSweep);
        }

        public void SetSweepBlendback()
        {
            this._animator.SetTrigger(SweepBlendback);
        }

        public void SetMultiplierSweepBlendback(float duration, float sequenceTimeScale)
        {
            float animationDuration = duration / sequenceTimeScale;
            // The fitted multiplier is scaled by scaleSpeedSweepBlendback (default 2), so by
            // default the blendback uses half its window.
            float multiplier = this.blendbackSweepDuration / animationDuration;
            this._animator.SetFloat(MultiplierSweepBlendback,
                multiplier * this.scaleSpeedSweepBlendback);
        }

        public void SetAnticipateSlam()
        {
            this._animator.SetTrigger(AnticipateSlam);
        }

        public void SetMultiplierAnticipateSlam(float duration, float sequenceTimeScale)
        {
            float animationDuration = duration / sequenceTimeScale;
            // Same fit as the sweep anticipation, then scaled by anticipateSlamScale.
            float multiplier = this.anticipateSlamDuration / animationDuration;
            this._animator.SetFloat(MultiplierAnticipateSlam,
                multiplier * anticipateSlamScale);
        }

        public void SetSlam()
        {
            this._animator.SetTrigger(Slam);
        }

        public void SetMultiplierSlam(float duration, float sequenceTimeScale)
        {
            float animationDuration = duration / sequenceTimeScale;
            // Same split as SetMultiplierSweep, using the slam clip lengths and
            // slamAttackTimingNormialze.
            float sweepMultiplier = this.slamDuration /
                                    (animationDuration * this.slamAttackTimingNormialze);
            float endSweepMultiplier = this.endSlamDuration / (animationDuration *
                (1f - this.slamAttackTimingNormialze));
            this._animator.SetFloat(MultiplierSlam, sweepMultiplier);
            this._animator.SetFloat(MultiplierEndSlam,
                endSweepMultiplier * this.scaleSpeedEndSlam);
        }

        public void SetSlamBlendback()
        {
            this._animator.SetTrigger(SlamBlendback);
        }

        public void SetMultiplierSlamBlendback(float duration, float sequenceTimeScale)
        {
            float animationDuration = duration / sequenceTimeScale;
            float multiplier = this.blendbackSlamDuration / animationDuration;
            this._animator.SetFloat(MultiplierSlamBlendback,
                multiplier * this.scaleSpeedSlamBlendback);
        }
    }
}
