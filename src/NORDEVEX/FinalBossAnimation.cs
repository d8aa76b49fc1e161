/*
 * Drives a boss Animator through fixed parameter hashes and an AnimatorOverrideController, so
 * action clips can be swapped into generic states. Actions play as start, an optional hold and an
 * optional finish, with speeds scaled from the configs. Dashes are played either by side or by an
 * X/Z blend, and a flag stops a second float dash from starting before StopDash. Most entry points
 * return early when the Animator is missing.
 */
using UnityEngine;

namespace NORDEVEX
{
    public class FinalBossAnimation : IAnimationProvider
    {
        private static readonly int Dead = Animator.StringToHash("Dead");
        private static readonly int StartDash = Animator.StringToHash("StartDash");
        private static readonly int StopDashID = Animator.StringToHash("StopDash");
        private static readonly int DashBlend = Animator.StringToHash("DashBlend");
        private static readonly int Cancel = Animator.StringToHash("Cancel");
        private static readonly int DashX = Animator.StringToHash("DashX");
        private static readonly int DashZ = Animator.StringToHash("DashZ");

        private static readonly int StartAction = Animator.StringToHash("StartAction");
        private static readonly int HoldingAction = Animator.StringToHash("Hold");
        private static readonly int HasEnd = Animator.StringToHash("HasEnd");

        private static readonly int StartActionSpeed = Animator.StringToHash("StartActionSpeed");
        private static readonly int HoldActionSpeed = Animator.StringToHash("HoldActionSpeed");
        private static readonly int EndActionSpeed = Animator.StringToHash("EndActionSpeed");

        private readonly Animator _animator;
        private bool _startDash;
        /// <summary>
        /// Wraps the Animator's controller so that clips can be replaced by state name.
        /// </summary>
        private readonly AnimatorOverrideController aoc;

        public FinalBossAnimation(Animator animator)
        {
            _animator = animator;
            // The constructor installs the override controller, so the Animator is changed as soon
            // as the object is created.
            aoc = new AnimatorOverrideController(animator.runtimeAnimatorController);
            animator.runtimeAnimatorController = aoc;
        }

        public void SetDead()
        {
            if (!_animator)
                return;

            _animator.SetTrigger(Dead);
            _animator.SetBool(Dead, true);
        }

        public void CancelAnimation()
        {
            if (!_animator)
                return;

            _animator.SetTrigger(Cancel);
        }

        public void PlayAnim(ActionAnimConfigCombine config)
        {
            // Uses the clip's own length as the target duration.
            PlayAnimWithDuration(config, config.activate.clip.length);
        }

        public void PlayAnimWithDuration(ActionAnimConfigCombine config, float duration)
        {
            // Only the start clip has its speed fitted to the given duration and trigger time;
            // hold and finish use the speeds from their own configs.
            SetupAnim(config.activate, "StartAction", StartActionSpeed, duration, config.triggerEventTime);
            if (config.hasHold)
                SetupAnim(config.hold, "HoldAction", HoldActionSpeed);
            if (config.hasFinish)
                SetupAnim(config.finish, "EndAction", EndActionSpeed);

            // HasEnd is true only when the config has both a hold and a finish; Hold follows
            // hasHold alone.
            _animator.SetBool(HasEnd, config.hasHold && config.hasFinish);
            _animator.SetBool(HoldingAction, config.hasHold);
            _animator.SetTrigger(StartAction);
        }

        private void SetupAnim(AnimWithSpeedModifier config, string actionName, int speedKey, float duration,
            float trigger)
        {
            aoc[actionName] = config.clip;
            _animator.SetFloat(speedKey, config.CalculateSpeed(duration, trigger));
        }

        private void SetupAnim(AnimWithSpeedModifier config, string actionName, int speedKey)
        {
            aoc[actionName] = config.clip;
            _animator.SetFloat(speedKey, config.CalculateSpeed());
        }

        /// <summary>
        /// Plays a single clip with no hold; it does not change any speed parameter.
        /// </summary>
        public void PlayAnim(AnimationClip clip)
        {
            aoc["StartAction"] = clip;
            _animator.SetBool(HoldingAction, false);
            _animator.SetTrigger(StartAction);
        }

        /// <summary>
        /// Hold stays true until StopHoldingAnim clears it.
        /// </summary>
        public void PlayAnimHolding(AnimationClip startClip, AnimationClip holdClip)
        {
            aoc["StartAction"] = startClip;
            aoc["HoldAction"] = holdClip;
            _animator.SetBool(HoldingAction, true);
            _animator.SetTrigger(StartAction);
        }

        public void StopHoldingAnim()
        {
            _animator.SetBool(HoldingAction, false);
        }

        public void PlayDash(DashSide side)
        {
            if (!_animator)
                return;

            if (_startDash)
                return;

            // Maps the side to a blend value: Front 0, Back 1, Left 2, Right 3, and any other
            // value to 0.
            var value = side switch
            {
                DashSide.Front => 0,
                DashSide.Back => 1,
                DashSide.Left => 2,
                DashSide.Right => 3,
                _ => 0
            };
            _animator.SetFloat(DashBlend, value);
            _animator.SetTrigger(StartDash);
        }

        public void PlayDash(float x, float z)
        {
            if (!_animator)
                return;

            if (_startDash)
                return;

            // The flag is set so that a second call is ignored until StopDash clears it.
            _startDash = true;
            _animator.SetFloat(DashX, x);
            _animator.SetFloat(DashZ, z);
            _animator.SetTrigger(StartDash);
        }

        public void StopDash()
        {
            if (!_animator)
                return;

            // The stop trigger fires only after a float dash has started.
            if (!_startDash)
                return;

            _startDash = false;
            _animator.SetTrigger(StopDashID);
        }
    }
}
