/*
 * The launcher moves its gun transform through three DOTween phases: appear, kickback and rest. On
 * appear, it measures the flat distance from the muzzle to the target and maps it through the look
 * curve. That gives both a gun pitch (rotationGun) and a bullet rotation offset, and the gun is
 * then tweened to that pitch. CustomWeaponAppear joins a kickback tween to a caller's sequence,
 * and that tween starts from rotationGun, so CreateAppearTween must run first. The kickback also
 * fires the Reload trigger once near its end. The disappear tween waits restDuration and then sets
 * the Idle trigger.
 */
using DG.Tweening;
using System;
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Profiling;

#pragma warning disable CS0618

namespace NORDEVEX
{
    public class AlchemyLauncherController : RangedWeaponControllerBase
    {
        /// <summary>
        /// Fraction of the kickback tween's 0..1 progress that must be passed before the Reload
        /// trigger fires.
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        private float normalizeTimeStartReloadAnim = .9f;
        [SerializeField] private Animator animator;
        [SerializeField] private Transform originTransform;
        [SerializeField] private Transform projectileMountingTransform;
        [SerializeField] private Transform originMuzzleTrans;
        [SerializeField] private float maxDurationBlendSubMaterial = .4f;
        [SerializeField] private float idleRotation;
        [SerializeField] private Vector3 idlePosition = Vector3.zero;
        [SerializeField] private AnimationCurve rotationAppearCurve;
        [SerializeField] private AnimationCurve rotationLookCurve;
        /// <summary>
        /// Packs four values: x and y are the min and max distance, z is the pitch at the min
        /// distance and w is the pitch at the max distance.
        /// </summary>
        [SerializeField] private float4 rotationRemapLookCurve;
        [SerializeField] private float2 defaultOffsetBulletRotRemap;
        [SerializeField] private float defaultReloadAnimDuration = 1.133f;
        [SerializeField, Range(0,1)] 
        private float scaleReloadAnim = .8f;

        [SerializeField] private float restDuration = .5f;
        [SerializeField] private float kickbackAndReturnDuration = .63f;

        [SerializeField] private float remapCurveAppearZeroRotation;
        [SerializeField, Space(10f)] private bool enableKickbackRotation = true;
        [SerializeField] private AnimationCurve rotationKickbackCurve;
        [SerializeField] private float remapCurveKickbackOneRotation = 5f;
        [SerializeField, Space(15f)] private bool enableKickbackPosition = true;
        [SerializeField] private AnimationCurve positionKickbackCurve;
        [SerializeField] private float remapCurveKickbackZeroPosition = -25f;
        [SerializeField] private float remapCurveKickbackOnePosition = 5f;
        [SerializeField] private float normalizeKickbackPosition = 0f;

        /// <summary>
        /// Animator parameter hashes are computed once and shared by every instance.
        /// </summary>
        private static readonly int Reload = Animator.StringToHash("Reload");
        private static readonly int Idle = Animator.StringToHash("Idle");
        private static readonly int Multiplier = Animator.StringToHash("Multiplier");

        private float distanceToEnemy = 0f;
        private float rotationGun;
        private Vector3 defaultOffsetBulletRot;
        
        public override Transform ProjectileMountingTransform => projectileMountingTransform;
        
        public override bool HasAppearOverride => true;
        public override bool HasDisappearOverride => true;

        /// <summary>
        /// The spawn point of the projectile
        /// </summary>
        public Transform OriginMuzzleTrans => originMuzzleTrans;

        /// <summary>
        /// Returns the rotation of the bullet/muzzle set in the inspector + the rotation that was set during the appear (depending on the distance to the enemy)
        /// </summary>
        public Vector3 DefaultOffetBulletRot => defaultOffsetBulletRot;

        #region Appear

        public override Tween CreateAppearTween(float duration, Ease easeFunc, Vector3 targetPosition)
        {
            Vector3 src = originMuzzleTrans.position;
            // Both heights are zeroed so the distance is measured on the ground plane and height
            // differences leave the pitch unchanged.
            src.y = 0;
            targetPosition.y = 0;
            distanceToEnemy = Vector3.Distance(src, targetPosition);
            distanceToEnemy = math.clamp(distanceToEnemy, rotationRemapLookCurve.x, rotationRemapLookCurve.y);
            // Example: with x=2, y=10 and a distance of 6, unlerp gives 0.5, which the look curve
            // turns into t. With a linear curve t=0.5, so z=0 and w=20 give rotationGun=10.
            float t = rotationLookCurve.Evaluate(math.unlerp(rotationRemapLookCurve.x, rotationRemapLookCurve.y, distanceToEnemy));
            rotationGun = math.lerp(rotationRemapLookCurve.z, rotationRemapLookCurve.w, t);
            // The same t drives the bullet offset, and only its X (pitch) component is set.
            defaultOffsetBulletRot = new Vector3(math.lerp(defaultOffsetBulletRotRemap.x, defaultOffsetBulletRotRemap.y, t), 0, 0);

            // The getter always returns 0 and the setter receives the progress from 0 to 1, which
            // is fed into the appear curve.
            Tween tween = DOTween.To(() => 0, x =>
            {
                float rotFactor = rotationAppearCurve.Evaluate(x);
                // LerpUnclamped lets curve values outside 0..1 overshoot past rotationGun or
                // remapCurveAppearZeroRotation.
                float rot = Mathf.LerpUnclamped(remapCurveAppearZeroRotation, rotationGun, rotFactor);
                float finalRot = idleRotation + rot;
                originTransform.localRotation = Quaternion.Euler(finalRot, 0, 0);
            }, 1f, duration);

            return tween;
        }
        
        #endregion

        #region Attack
        public void CustomWeaponAppear(Sequence sequence, float weaponAppearDuration)
        {
            // This flag is captured per call, so each kickback tween sets the Reload trigger at
            // most once.
            bool reloaded = false;

            sequence.Join(DOTween
                .To(() => 0, (x) =>
                {
                    if (enableKickbackRotation)
                    {
                        float rotFactor = rotationKickbackCurve.Evaluate(x);
                        // Kickback starts from the pitch chosen at appear time, so it depends on
                        // CreateAppearTween having set rotationGun.
                        float rot = Mathf.LerpUnclamped(rotationGun, remapCurveKickbackOneRotation, rotFactor);
                        float finalRot = idleRotation + rot;
                        originTransform.localRotation = Quaternion.Euler(finalRot, 0, 0);
                    }

                    if (enableKickbackPosition)
                    {
                        // Position kickback is applied only in the first normalizeKickbackPosition
                        // fraction of the tween, and that segment is stretched to 0..1. Past it,
                        // the position keeps the last value written.
                        if (x <= normalizeKickbackPosition)
                        {
                            float remapped = math.remap(0, normalizeKickbackPosition, 0, 1, x);
                            float posFactor = positionKickbackCurve.Evaluate(remapped);
                            float z = Mathf.LerpUnclamped(remapCurveKickbackZeroPosition, remapCurveKickbackOnePosition, posFactor);
                            // The offset runs along the gun's current local forward, so it uses
                            // the rotation written just above in the same step.
                            Vector3 forward = idlePosition + originTransform.localRotation * Vector3.forward * z;
                            originTransform.localPosition = forward;
                        }
                    }

                    if (!reloaded)
                    {
                        if (x > normalizeTimeStartReloadAnim)
                        {
                            reloaded = true;

                            if (animator)
                            {
                                float cooldown = _rangedWeapon.actionTimer;
                                animator.SetTrigger(Reload);
                                // Example: cooldown 1, scale 0.8 and duration 1.133 give 1.133 /
                                // 0.8 ≈ 1.42, so the reload finishes within 80% of the cooldown. A
                                // cooldown of 2 gives about 0.71, which max raises to 1, so the
                                // animation is never slowed below normal speed.
                                float animMul = math.max(1, defaultReloadAnimDuration / (cooldown * scaleReloadAnim));
                                animator.SetFloat(Multiplier, animMul);
                            }
                        }
                    }
                }, 1, kickbackAndReturnDuration));
        }
        #endregion
        
        #region Disappear

        public override Tween CreateDisappearTween(float duration, Ease easeFunc)
        {
            // The setter is empty, so the tween only acts as a timer of restDuration before the
            // Idle trigger.
            Tween disappearTween = DOTween.To(() => 0, (_) =>
            {
            }, 1, restDuration).OnComplete(() =>
            {
                if(animator)
                    animator.SetTrigger(Idle);
            });

            return disappearTween;
        }

        #endregion
    }
}
