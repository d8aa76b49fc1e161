/*
 * Holds the hero's presentation state: its light, the point the camera follows, timed immunity
 * with an emission flicker, and a tweened alpha fade of the body. All of these are applied through
 * Character material properties. Initialize sets the flicker timing and color, and SetImmunity
 * starts a timer that Update counts down while it drives the flicker. FadeCharacter and
 * ShowCharacter hide or reveal the renderers around the fade. PostEnterGameInitialization makes
 * the hero fully visible again and re-enables HeroMovement.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The hero's root: light, camera tracking point, immunity with its flicker, and fading.
    /// </summary>
    public class Hero : MonoBehaviour
    {
        private static readonly string EmissionColorProperty = "_EmissionColor";
        private static readonly string AlphaProperty = "_Alpha";

        [SerializeField] private Light heroLight;
        [SerializeField] private Transform cameraTrackingTarget;
        [SerializeField] private float fadeDuration = 0.5f;

        private Character _character;
        private HeroMovement _heroMovement;
        private CharacterData _characterData;

        private float _immuneTotalTime;
        private Color _flickerColor;
        private float _immunityDuration;
        private float _immunityTimer;
        private bool _immunityFlash;
        private float _fade = 1f;
        private Tween _fadeTween;

        public AnimationCurve SetImmunityAnimationCurve { get; set; }
        public AnimationCurve SetImmunityFlickerAnimationCurve { get; set; }

        /// <summary>
        /// Held on during the inventory screen, victory and game over; no damage gets through.
        /// </summary>
        public bool PermanentImmunity { get; set; }

        /// <summary>
        /// Either source of immunity counts. The timer part ends by itself in Update, while
        /// PermanentImmunity lasts until a caller clears it.
        /// </summary>
        public bool IsInvulnerability => PermanentImmunity || _immunityTimer > 0f;

        public bool IsDie { get; set; }

        public CharacterData CharacterData => _characterData;

        private void Awake()
        {
            _character = GetComponent<Character>();
            _heroMovement = GetComponent<HeroMovement>();
            if (heroLight == null)
            {
                // When no light is assigned, the first Light under the hero is used, inactive
                // children included.
                heroLight = GetComponentInChildren<Light>(true);
            }

            if (heroLight != null)
            {
                // The light starts off, and only ShowLight turns it on.
                heroLight.enabled = false;
            }
        }

        private void OnDestroy()
        {
            _fadeTween?.Kill();
        }

        public void Initialize(float immuneTotalTime, Color flickerColor)
        {
            _immuneTotalTime = immuneTotalTime;
            _flickerColor = flickerColor;
            _immunityTimer = 0f;
            PermanentImmunity = false;
            IsDie = false;
        }

        public void ShowLight()
        {
            if (heroLight != null)
            {
                heroLight.enabled = true;
            }
        }

        public void PostSelectInitialization(CharacterData characterData)
        {
            _characterData = characterData;
        }

        /// <summary>
        /// The hero is in play: visible, alive and free to move.
        /// </summary>
        public void PostEnterGameInitialization()
        {
            IsDie = false;
            // The fade state and shader alpha are set to 1 directly, without a tween, so a hero
            // faded out earlier shows up at once.
            _fade = 1f;
            if (_character != null)
            {
                _character.SetRenderersEnabled(true);
                _character.SetMaterialProperty(AlphaProperty, _fade);
            }

            if (_heroMovement != null)
            {
                _heroMovement.enabled = true;
            }
        }

        public Vector3 CameraTrackingPosition()
        {
            // Without a tracking target, the camera follows the hero root's position, forward and
            // rotation.
            return cameraTrackingTarget != null ? cameraTrackingTarget.position : transform.position;
        }

        public Vector3 CameraTrackingForward()
        {
            return cameraTrackingTarget != null ? cameraTrackingTarget.forward : transform.forward;
        }

        public Quaternion CameraTrackingRotation()
        {
            return cameraTrackingTarget != null ? cameraTrackingTarget.rotation : transform.rotation;
        }

        /// <summary>
        /// Immune for the duration (0 ends it at once); with flash the body flickers meanwhile.
        /// </summary>
        public void SetImmunity(float duration, bool flash)
        {
            _immunityDuration = Mathf.Max(0f, duration);
            // A new call replaces the running immunity rather than extending it: with 2 s left, a
            // call with 1 s leaves 1 s.
            _immunityTimer = _immunityDuration;
            // Flashing needs a positive duration. Otherwise the emission is cleared at once, so no
            // flicker left from an earlier call stays on.
            _immunityFlash = flash && _immunityDuration > 0f;
            if (!_immunityFlash)
            {
                SetFlicker(0f);
            }
        }

        private void Update()
        {
            // Nothing runs without timed immunity, so PermanentImmunity alone never flickers.
            if (_immunityTimer <= 0f)
            {
                return;
            }

            _immunityTimer -= Time.deltaTime;
            if (_immunityTimer <= 0f)
            {
                // On expiry the timer is pinned to 0 and the emission cleared, so the last flicker
                // frame does not linger.
                _immunityTimer = 0f;
                _immunityFlash = false;
                SetFlicker(0f);
                return;
            }

            if (_immunityFlash)
            {
                // The flicker repeats every immuneTotalTime; the VFX curve scales it over the whole
                // immunity.
                float elapsed = _immunityDuration - _immunityTimer;
                // With immuneTotalTime 0.2 and 0.5 s elapsed, Repeat gives 0.1, so cycle is 0.5.
                // An immuneTotalTime of 0 holds cycle at 0.
                float cycle = _immuneTotalTime > 0f ? Mathf.Repeat(elapsed, _immuneTotalTime) / _immuneTotalTime : 0f;
                float flicker = SetImmunityFlickerAnimationCurve != null ? SetImmunityFlickerAnimationCurve.Evaluate(cycle) : 1f;
                // A missing curve counts as 1. Intensity samples elapsed over the full duration:
                // 0.5 s of a 1 s immunity reads the curve at 0.5.
                float intensity = SetImmunityAnimationCurve != null ? SetImmunityAnimationCurve.Evaluate(elapsed / _immunityDuration) : 1f;
                SetFlicker(flicker * intensity);
            }
        }

        private void SetFlicker(float amount)
        {
            if (_character != null)
            {
                // The amount scales the whole color, so 0 gives a black emission.
                _character.SetMaterialProperty(EmissionColorProperty, _flickerColor * amount);
            }
        }

        public void FadeCharacter(Action completeCallback)
        {
            FadeTo(0f, () =>
            {
                if (_character != null)
                {
                    // The renderers are disabled only after the fade finishes, so the body stays
                    // visible while its alpha falls.
                    _character.SetRenderersEnabled(false);
                }

                completeCallback?.Invoke();
            });
        }

        public void ShowCharacter(Action completeCallback)
        {
            if (_character != null)
            {
                // The renderers come on before the fade-in, so the tween from the current alpha up
                // to 1 can be seen.
                _character.SetRenderersEnabled(true);
            }

            FadeTo(1f, () => completeCallback?.Invoke());
        }

        private void FadeTo(float target, TweenCallback onComplete)
        {
            // Killing the previous tween lets the new fade start from wherever _fade stopped; the
            // callback of the killed tween never runs.
            _fadeTween?.Kill();
            _fadeTween = DOTween.To(() => _fade, x =>
                {
                    _fade = x;
                    if (_character != null)
                    {
                        _character.SetMaterialProperty(AlphaProperty, x);
                    }
                }, target, fadeDuration)
                .OnComplete(onComplete);
        }
    }
}
