/*
 * Switches a shield's feedback between a parry effect and a ready effect. Each setter first stops
 * the other feedback if it is playing, then plays its own, and skips any feedback left unassigned.
 */
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Serialization;

namespace NORDEVEX
{
    public class ShieldController : MonoBehaviour
    {
        [SerializeField]
        MMF_Player feedbackParry;

        [SerializeField]
        MMF_Player feedbackReady;

        public void SetParry()
        {
            // Stopping the ready feedback first keeps the two effects from overlapping.
            if (feedbackReady != null && feedbackReady.IsPlaying)
            {
                feedbackReady.StopFeedbacks();
            }

            if (feedbackParry != null)
            {
                feedbackParry.PlayFeedbacks();
            }
        }

        public void SetReady()
        {
            if (feedbackParry != null && feedbackParry.IsPlaying)
            {
                feedbackParry.StopFeedbacks();
            }

            if (feedbackReady != null)
            {
                feedbackReady.PlayFeedbacks();
            }
        }

    }
}
