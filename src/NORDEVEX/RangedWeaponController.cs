/*
 * Controls a bow-style weapon whose string is driven by an Animator, with an optional spline
 * follower used for an appear motion. ResetState fires the reset trigger, rewinds the follower to
 * the spline start, and plays the anticipate feedback. SetAttackState fires an attack trigger,
 * optionally alternating between two triggers, and then plays the attack feedback. SetReadyState
 * plays the ready feedback. CreateAppearTween either moves the follower along the spline and hides
 * it afterwards, or returns an empty tween that only spans appearDuration.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace NORDEVEX
{
    public class RangedWeaponController : RangedWeaponControllerBase
    {
        [SerializeField]
        private StringControlType stringControlType;

        [SerializeField]
        private bool enableSplineAnimation;

        [SerializeField]
        private Dreamteck.Splines.SplineFollower splineFollower;

        [SerializeField]
        private Transform projectileMountingTransform;

        [SerializeField]
        private Animator stringAnimator;

        [SerializeField]
        private bool enableAppearDuration = false;

        [SerializeField]
        private float appearDuration = 0.1f;

        [SerializeField]
        protected bool enableAttackFeedback = false;

        [SerializeField]
        private bool enableAttack2Trigger = false;

        [SerializeField]
        private MMFeedbacks feedbackAttack;

        [SerializeField]
        private MMFeedbacks feedbackAnticipate;

        [SerializeField]
        private MMFeedbacks feedbackReady;

        public StringControlType StringControlType => stringControlType;
        public Animator Animator => stringAnimator;

        public override Transform ProjectileMountingTransform => projectileMountingTransform;

        private void Start()
        {
            // Uses the same sequence as ResetState, so the follower starts visible at the
            // beginning of the spline.
            if (enableSplineAnimation)
            {
                splineFollower.spline.RebuildImmediate();
                splineFollower.SetPercent(0);
                splineFollower.gameObject.SetActive(true);
            }
        }

        public override void ResetState()
        {
            // Animator triggers fire only when the string is set to Animator control and an
            // animator is assigned.
            if (stringControlType == StringControlType.Animator && stringAnimator)
            {
                stringAnimator.SetTrigger(ResetID);
            }

            if (enableSplineAnimation)
            {
                splineFollower.spline.RebuildImmediate();
                splineFollower.SetPercent(0);
                splineFollower.gameObject.SetActive(true);
            }
            PlayAnticipateFeedbacks();
        }

        public void Test1()
        {
            GetComponent<Dreamteck.Splines.SplineComputer>().RebuildImmediate(true, true);
            splineFollower.gameObject.SetActive(true);
            splineFollower.SetPercent(0);
        }

        protected static readonly int ResetID = Animator.StringToHash("Reset");
        protected static readonly int AttackID = Animator.StringToHash("Attack");
        protected static readonly int Attack_2_ID = Animator.StringToHash("Attack2");
        protected static readonly int PullID = Animator.StringToHash("Pull");

        /// <summary>
        /// The appear override is reported when either option is on, but the disappear override
        /// only for splines; CreateDisappearTween still returns null.
        /// </summary>
        public override bool HasAppearOverride => enableSplineAnimation || enableAppearDuration;
        public override bool HasDisappearOverride => enableSplineAnimation;

        public override Tween CreateAppearTween(float duration, Ease easeFunc, Vector3 targetPosition)
        {
            if (enableSplineAnimation)
            {
                // Drives the follower from 0 to 1 along the spline over the caller's duration and
                // ease, then deactivates it; ResetState reactivates it.
                return DOTween.To(() => 0f, x => splineFollower.SetPercent(x), 1f, duration)
                .SetEase(easeFunc)
                .OnComplete(() => splineFollower.gameObject.SetActive(false));
            }
            if(enableAppearDuration)
            {
                // The setter is empty, so this tween only occupies appearDuration and ignores the
                // caller's duration.
                return DOTween.To(() => 0, x => {}, 1, appearDuration);
            }

            return null;
        }

        public override Tween CreateDisappearTween(float duration, Ease easeFunc)
        {
            return null;
        }

        /// <summary>
        /// Counts Animator attacks. With Attack2 enabled, counts 0, 1, 2 fire Attack, Attack2,
        /// Attack. ResetState never resets the counter, so the alternation carries across cycles.
        /// </summary>
        private int counter = 0;
        public override void SetAttackState()
        {
            if (stringControlType == StringControlType.Animator && stringAnimator)
            {
                int attackId = AttackID;
                if(enableAttack2Trigger)
                {
                    if(counter % 2 == 1)
                    {
                        attackId = Attack_2_ID;
                    }
                }

                stringAnimator.SetTrigger(attackId);
                ++counter;
            }

            PlayAttackFeedbacks();
        }

        /// <summary>
        /// Attack, anticipate and ready feedbacks all share the single enableAttackFeedback gate.
        /// </summary>
        public virtual void PlayAttackFeedbacks()
        {
            if(enableAttackFeedback && feedbackAttack != null)
            {
                feedbackAttack.PlayFeedbacks();
            }
        }

        public virtual void PlayAnticipateFeedbacks()
        {
            if(enableAttackFeedback && feedbackAnticipate != null)
            {
                feedbackAnticipate.PlayFeedbacks();
            }
        }

        public override void SetReadyState()
        {
            if(enableAttackFeedback && feedbackReady != null)
            {
                feedbackReady.PlayFeedbacks();
            }
        }
    }
}
