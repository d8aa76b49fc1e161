/*
 * Drives a crossbow's string Animator, MMFeedbacks and optional particle VFX through the attack,
 * reset and reload steps that the base controller exposes. Setup resolves a stat provider and
 * sound player from the shared container, caches the weapon's attack speed, and collects the child
 * particle systems along with their original start colors. SetAttackState fires the attack trigger
 * and feedbacks. ResetState scales the animator speed from attack speed and plays the reset
 * feedback. The disappear tween acts as a reload: it fades particle alpha in from 0 to 1, fires
 * the reload trigger, and plays the ready feedback once past a threshold. Setup must run before
 * ResetState or the disappear tween, since both read state it fills.
 */
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class AdvancedCrossbowController : RangedWeaponControllerBase
    {
        [SerializeField]
        private Animator stringAnimator;

        [SerializeField]
        private Transform projectileMountingTransform;

        [SerializeField]
        private bool enableShowProjectile;

        [SerializeField]
        private bool enableAttackFeedback = false;

        [SerializeField]
        private bool enableAttackFeedbackVFX = false;

        [SerializeField]
        private MMFeedbacks feedbackAttack;

        [SerializeField]
        private MMFeedbacks feedbackReset;

        [SerializeField]
        private MMFeedbacks feedbackReady;

        [SerializeField]
        private bool enableReloadSfx = false;

        [SerializeField]
        private AudioBundle reloadAudioBundle;

        [SerializeField]
        private MMFeedbacks feedbackAttackVFX;

        [SerializeField]
        private GameObject particleVfx;

        private IWeaponStatProvider _statProvider;
        private ISoundPlayer _soundPlayer;
        private float attackSpeed;
        private ParticleSystem[] _particleSystems;

        /// <summary>
        /// Length in seconds of the disappear (reload) tween, so the particle fade and the ready
        /// threshold both follow it.
        /// </summary>
        [SerializeField]
        private float defaultReloadAnimationDuration = 0.967f;

        /// <summary>
        /// Divided by attack speed in ResetState to derive the animator Multiplier.
        /// </summary>
        [SerializeField]
        private float defaultTotalAnimationDuration = 1.6f;

        /// <summary>
        /// Threshold on the tween value (0 to 1) above which the ready feedback plays, once per
        /// disappear tween.
        /// </summary>
        [SerializeField, Range(0, 1)]
        private float timeNormalizeShowProjectile = 0.5f;

        [SerializeField]
        private InterporlationEases particleFadeEase = InterporlationEases.EaseOutBack;

        /// <summary>
        /// Holds one start color per entry of _particleSystems, in the same order, so index i in
        /// SetParticleVFXAlpha pairs each system with its own original color.
        /// </summary>
        private List<ParticleSystem.MinMaxGradient> originalParticleState = new();

        /// <summary>
        /// Parameter names are hashed once so animator calls avoid string lookups.
        /// </summary>
        private static int Multiplier = Animator.StringToHash("Multiplier");
        private static int Attack = Animator.StringToHash("Attack");
        private static int Reload = Animator.StringToHash("Reload");
        private static int Idle = Animator.StringToHash("Idle");

        public override bool HasAppearOverride => true;

        public override bool HasDisappearOverride => true;

        public override Transform ProjectileMountingTransform => projectileMountingTransform;

        public override void Setup(StandardRangedWeapon standardRangedWeapon)
        {
            base.Setup(standardRangedWeapon);
            _statProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();

            // Cached here because ResetState divides by it on every reset.
            attackSpeed = _statProvider.GetWeaponAttackSpeed(_rangedWeapon.WeaponData, _rangedWeapon.InstancedItem.Rarity, _rangedWeapon.InstancedItem);

            SetupParticleVFX();
        }

        public override Tween CreateAppearTween(float duration, Ease easeFunc, Vector3 targetPosition) => null;

        public override Tween CreateDisappearTween(float duration, Ease easeFunc)
        {
            // The lambdas capture this flag, so the ready feedback fires only once even though the
            // setter runs on every tween update.
            bool showArrow = false;
            // The getter always returns 0, so the fade restarts from zero regardless of the
            // current particle alpha.
            return DOTween.To(() => 0f, (x) =>
            {
                SetParticleVFXAlpha(x);

                if(enableShowProjectile && showArrow == false && x > timeNormalizeShowProjectile)
                {
                    showArrow = true;

                    if (enableAttackFeedback && feedbackReady != null)
                    {
                        feedbackReady.PlayFeedbacks();
                    }
                }
            }, 1f, defaultReloadAnimationDuration)
            .OnStart(() =>
            {
                // Emission starts when the tween begins, so particles appear while the setter
                // raises their alpha.
                StartEmitParticle();

                if (stringAnimator)
                {
                    stringAnimator.SetTrigger(Reload);

                    // The reload sound is nested under the animator check, so it never plays when
                    // no stringAnimator is assigned.
                    if(enableReloadSfx && reloadAudioBundle && _soundPlayer != null)
                    {
                        _soundPlayer.PlayThrottledSFXSound(reloadAudioBundle);
                    }
                }
            })
            .OnComplete(() =>
            {
                if (stringAnimator)
                {
                    // Returns the string to rest once the reload fade finishes.
                    stringAnimator.SetTrigger(Idle);
                }
            });
        }

        public override void SetAttackState()
        {
            if (stringAnimator)
            {
                stringAnimator.SetTrigger(Attack);
            }

            PlayAttackFeedbacks();
        }

        public override void ResetState()
        {
            if (stringAnimator)
            {
                // Example: total 1.6 with attack speed 0.8 gives 2.0, while attack speed 2.0 gives
                // 0.8, which is clamped to 1. The result is then multiplied by the shot type's
                // sequence multiplier when that option is enabled.
                stringAnimator.SetFloat(Multiplier, Mathf.Max(1.0f, defaultTotalAnimationDuration / attackSpeed) *
                (_rangedWeapon.WeaponShotType.useSequenceTimeScaleMultiplier ? _rangedWeapon.WeaponShotType.sequenceTimeScaleMultiplier : 1));
            }

            // Only ever activates the VFX object; nothing in this class deactivates it again.
            SetActiveParticleVFXOnFirstRun();

            PlayAnticipateFeedbacks();
        }

        private void PlayAttackFeedbacks()
        {
            if (enableAttackFeedback && feedbackAttack != null)
            {
                feedbackAttack.PlayFeedbacks();
            }

            if (enableAttackFeedbackVFX && feedbackAttackVFX != null)
            {
                feedbackAttackVFX.PlayFeedbacks();
            }
        }

        private void PlayAnticipateFeedbacks()
        {
            if (enableAttackFeedback && feedbackReset != null)
            {
                feedbackReset.PlayFeedbacks();
            }
        }

        #region VFX
        private void SetupParticleVFX()
        {
            // A missing VFX object turns the feature off, so every later VFX method skips its
            // work.
            if (particleVfx == null)
                enableAttackFeedbackVFX = false;

            if (enableAttackFeedbackVFX)
            {
                // Passing true includes inactive children, so systems under a still-disabled VFX
                // object are gathered; ResetState activates that object later.
                _particleSystems = particleVfx.GetComponentsInChildren<ParticleSystem>(true);
                GetOriginalAlphaValues();
            }
        }

        private void SetActiveParticleVFXOnFirstRun()
        {
            if (!(enableAttackFeedbackVFX && particleVfx)) return;

            if (!particleVfx.activeSelf) particleVfx.SetActive(true);
        }

        private void GetOriginalAlphaValues()
        {
            if (_particleSystems == null) return;

            foreach (var s in _particleSystems)
            {
                var main = s.main;
                originalParticleState.Add(main.startColor);
            }
        }

        /// <summary>
        /// Public entry that zeroes the eased alpha and clears any live particles.
        /// </summary>
        public void ClearParticleVFXAlpha()
        {
            SetParticleVFXAlpha(0);
            StopEmitParticle();
        }

        private void StopEmitParticle()
        {
            if (enableAttackFeedbackVFX)
            {
                if (_particleSystems == null) return;

                foreach (var particleSystem in _particleSystems)
                {
                    // withChildren is false because child systems are already in the array and are
                    // stopped individually.
                    particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }
        }

        private void StartEmitParticle()
        {
            if (enableAttackFeedbackVFX)
            {
                if (_particleSystems == null) return;

                foreach (var particleSystem in _particleSystems)
                {
                    // Play(false) is used for the same reason: each child system is started by its
                    // own loop entry.
                    particleSystem.Play(false);
                }
            }
        }

        private void SetParticleVFXAlpha(float alpha)
        {
            if (enableAttackFeedbackVFX)
            {
                if (_particleSystems == null) return;

                for (int i = 0; i < _particleSystems.Length; i++)
                {
                    var s = _particleSystems[i];
                    // The raw tween value passes through particleFadeEase before it is applied, so
                    // the fade curve is set by that field rather than by the tween.
                    var easeAlpha = InterpolationKit.Ease(particleFadeEase, alpha);
                    s.InterpolateStartColorAlpha(originalParticleState[i], easeAlpha);
                }
            }
        }
        #endregion
    }
}
