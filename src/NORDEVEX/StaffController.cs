/*
 * Drives a staff weapon's visuals. When enabled, the staff plays an attack feedback, and it
 * replaces the default appear and disappear motion with curve-driven rotation tweens. Both tweens
 * animate a value from 0 to 1 over the given duration and feed it through an animation curve. The
 * curve result is remapped into a min..max offset and added to idleRotation. The sum becomes
 * originTransform's local X rotation.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace NORDEVEX
{
    public class StaffController : RangedWeaponControllerBase
    {
        [SerializeField] private Transform projectileMountingTransform;
        [SerializeField] private Transform originTransform;

        [Header("Rotation Configuration")]
        [SerializeField] private float idleRotation = -75f;
        [SerializeField] private AnimationCurve rotationAppearCurve;
        [SerializeField] private float appearCurveRemapMin = 0f;
        [SerializeField] private float appearCurveRemapMax = 1f;
        [SerializeField] private AnimationCurve rotationDisappearCurve;
        [SerializeField] private float disappearCurveRemapMin = 0f;
        [SerializeField] private float disappearCurveRemapMax = 1f;

        [SerializeField] private bool enableAttackFeedback;
        [SerializeField] private MMFeedbacks feedbackAttack;

        public override Transform ProjectileMountingTransform => projectileMountingTransform;

        public override void SetAttackState()
        {
            // The feedback plays only when it is enabled and assigned.
            if (enableAttackFeedback && feedbackAttack != null)
            {
                feedbackAttack.PlayFeedbacks();
            }
        }

        /// <summary>
        /// These flags tell the base controller to use the tweens below.
        /// </summary>
        public override bool HasAppearOverride => true;
        public override bool HasDisappearOverride => true;

        public override Tween CreateAppearTween(float duration, Ease easeFunc, Vector3 targetPosition)
        {
            return DOTween.To(() => 0f, x =>
            {
                float evaluate = rotationAppearCurve.Evaluate(x);
                // LerpUnclamped lets curve values outside 0..1 overshoot the remap range. For
                // example, an evaluate of 0.5 with the remap range 0..1 gives 0.5, so the rotation
                // is -74.5 degrees with the default idleRotation.
                float remapped = Mathf.LerpUnclamped(appearCurveRemapMin, appearCurveRemapMax, evaluate);
                float value = idleRotation + remapped;
                originTransform.localRotation = Quaternion.Euler(value, 0, 0);
            }, 1, duration);
        }

        public override Tween CreateDisappearTween(float duration, Ease easeFunc)
        {
            // Mirrors the appear tween but uses the disappear curve and its own remap range.
            return DOTween.To(() => 0f, x =>
            {
                float evaluate = rotationDisappearCurve.Evaluate(x);
                float remapped = Mathf.LerpUnclamped(disappearCurveRemapMin, disappearCurveRemapMax, evaluate);
                float value = idleRotation + remapped;
                originTransform.localRotation = Quaternion.Euler(value, 0, 0);
            }, 1, duration);
        }
    }

}
