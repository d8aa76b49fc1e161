/*
 * Swaps in separate attack, anticipate and ready feedbacks when LastAttack is set. With LastAttack
 * false each override simply defers to the base; with it true the base is skipped entirely and the
 * matching feedback plays only if enableAttackFeedback is on and that feedback is assigned,
 * otherwise nothing plays.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

namespace NORDEVEX
{
    public class CrossvolverController : RangedWeaponController
    {
        public bool LastAttack { get; set; }
        [SerializeField] private MMFeedbacks feedbackLastAttack;
        [SerializeField] private MMFeedbacks feedbackLastAnticipate;
        [SerializeField] private MMFeedbacks feedbackLastReady;

        public override void PlayAttackFeedbacks()
        {
            if (!LastAttack)
            {
                base.PlayAttackFeedbacks();
                return;
            }

            if (enableAttackFeedback && feedbackLastAttack != null)
            {
                feedbackLastAttack.PlayFeedbacks();
            }
        }

        public override void PlayAnticipateFeedbacks()
        {
            if (!LastAttack)
            {
                base.PlayAnticipateFeedbacks();
                return;
            }
            
            if (enableAttackFeedback && feedbackLastAnticipate != null)
            {
                feedbackLastAnticipate.PlayFeedbacks();
            }
        }

        public override void SetReadyState()
        {
            if (!LastAttack)
            {
                base.SetReadyState();
                return;
            }
            
            if (enableAttackFeedback && feedbackLastReady != null)
            {
                feedbackLastReady.PlayFeedbacks();
            }
        }
    }
}
