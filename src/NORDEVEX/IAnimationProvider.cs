/*
 * Animation contract: dash by side or by an x/z direction, playback from a config or a clip, timed
 * playback, and a hold sequence.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface IAnimationProvider
    {
        void PlayDash(DashSide side);
        void PlayDash(float x, float z);
        void StopDash();
        void CancelAnimation();
        void PlayAnim(ActionAnimConfigCombine config);
        void PlayAnimWithDuration(ActionAnimConfigCombine config, float duration);
        void PlayAnim(AnimationClip clip);
        /// <summary>
        /// Takes a start clip and a hold clip; StopHoldingAnim is the matching exit call.
        /// </summary>
        void PlayAnimHolding(AnimationClip startClip, AnimationClip holdClip);
        void StopHoldingAnim();
    }
}
