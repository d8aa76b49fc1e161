/*
 * Plays a pooled crystal-break effect that follows the hero. Break first scales in the intact
 * mesh, then swaps to the breaking mesh and shakes it while a shader frame runs through the crack
 * frames and then the break frames. Crack and break sounds play as those stages start. The
 * sequence is sped up to fit inside the hero's invincibility time. The object goes back to the
 * pool when the sequence completes or when an "ExitArea" game event arrives.
 */
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class TitaniteBreak : MonoBehaviour, MMEventListener<MMGameEvent>
    {
        [SerializeField]
        private MeshRenderer titaniteBreakMesh;

        [SerializeField]
        private MeshRenderer titaniteUnBreakMesh;

        [SerializeField]
        private GameObject titaniteUnBreakObject;

        [SerializeField]
        private GameObject titaniteBreakObject;

        /// <summary>
        /// Last shader frame of the break stage. The break stage starts one frame after
        /// maxFrameCrack.
        /// </summary>
        [SerializeField]
        private float titaniteBreakMaxFrame;

        /// <summary>
        /// The effect tracks the hero only while the current frame is below this value. With the
        /// default of 33, it stops following once the animation reaches frame 33.
        /// </summary>
        [SerializeField]
        private float maxFrameFollowHero = 33;

        [SerializeField]
        private float offsetHeight;

        /// <summary>
        /// Last frame of the crack stage, which runs from frame 1 up to this value.
        /// </summary>
        [SerializeField]
        private float maxFrameCrack;

        [SerializeField]
        private float emissionIntensity;

        [SerializeField]
        private float emissionIntensityDefault;

        /// <summary>
        /// Multiplier on the computed speed-up. See the timescale calculation in Break.
        /// </summary>
        [SerializeField]
        private float timeScaleTweenOffset;

        [Header("Shake Un Break Config")]
        [SerializeField]
        private float durationShake;
        [SerializeField]
        private float strengthShake;
        [SerializeField]
        private int vibratoShake;
        [SerializeField]
        private float randomnessShake;
        [SerializeField]
        private bool fadeOutShake;
        [SerializeField]
        private ShakeRandomnessMode shakeRandomnessMode;

        [Header("Tween Un Break")]
        [SerializeField]
        private bool useAnimationCurve;
        [SerializeField]
        private float unBreakFadeDuration;
        [SerializeField]
        private Ease unBreakFadeEase;
        [SerializeField]
        private AnimationCurve animationCurveUnBreakFade;

        [Header("Tween Break")]
        [SerializeField]
        private float titaniteBreakDuration;

        [Header("Tween Crack")]
        [SerializeField]
        private float titaniteCrackDuration;

        [Header("Sound Setup")]
        [SerializeField]
        private AudioBundle sfxCrack;
        [SerializeField]
        private AudioBundle sfxBreak;

        private bool _isPlaying;
        /// <summary>
        /// Shader property IDs are looked up once per class rather than on every SetFloat call.
        /// </summary>
        public static int DisplayFrame = Shader.PropertyToID("_displayFrame");
        public static int TitaniteBreakEmissionIntensity = Shader.PropertyToID("_EmissionIntensity");

        private Sequence _sequence;
        private InstancedMaterialHelper titaniteBreakHelper;
        private InstancedMaterialHelper titaniteUnBreakHelper;

        /// <summary>
        /// Drives the follow check in SetPosition. Only the crack and break tweens update it, and
        /// Reset returns it to 1.
        /// </summary>
        private float _currentFrame = 1.0f;
        private IHeroPositionProvider _heroPositionProvider;
        private ISoundPlayer _soundPlayer;

        private void Awake()
        {
            _heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            // A helper is built only for a mesh that is assigned. Break animates nothing unless
            // both helpers and their materials exist.
            if (titaniteBreakMesh)
            {
                titaniteBreakHelper = new InstancedMaterialHelper(titaniteBreakMesh);
            }
            if (titaniteUnBreakMesh)
            {
                titaniteUnBreakHelper = new InstancedMaterialHelper(titaniteUnBreakMesh);
            }
        }
        private void OnEnable()
        {
            // Listening is tied to the enabled state, so a disabled instance waiting in the pool
            // ignores ExitArea.
            this.MMEventStartListening<MMGameEvent>();
        }
        private void OnDisable()
        {
            this.MMEventStopListening<MMGameEvent>();
        }

        private void SetPosition()
        {
            if (_currentFrame < maxFrameFollowHero)
            {
                // Places the effect offsetHeight above the hero's target position on every frame
                // until the frame limit is reached.
                this.gameObject.transform.localPosition = _heroPositionProvider.GetTargetPosition() + new Vector3(0.0f, offsetHeight, 0);
            }
        }

        public void Break(float timeInvincibleHero)
        {
            // Kills any running sequence and hides both meshes, so calling Break again restarts
            // the effect instead of stacking sequences.
            Reset();
            _sequence = DOTween.Sequence();

            if (titaniteUnBreakHelper != null && titaniteUnBreakHelper.InstancedMaterial != null && titaniteBreakHelper != null && titaniteBreakHelper.InstancedMaterial != null)
            {
                // The intact mesh starts at zero scale and grows in. The break material is set
                // back to frame 1 before that mesh is shown.
                titaniteUnBreakObject.transform.localScale = Vector3.zero;
                titaniteUnBreakObject.SetActive(true);
                titaniteBreakHelper.InstancedMaterial.SetFloat(DisplayFrame, 1);

                if (useAnimationCurve)
                {
                    // Tweens x linearly from 0 to 1 and feeds it through the curve. Mathf.Lerp
                    // clamps its t, so curve values outside 0..1 give a scale of 0 or 1.
                    _sequence.Append(DOTween.To(() => 0f, x =>
                    {
                        float curveValue = animationCurveUnBreakFade.Evaluate(x);
                        float scaleValue = Mathf.Lerp(0.0f, 1.0f, curveValue);
                        titaniteUnBreakObject.transform.localScale = new Vector3(scaleValue, scaleValue, scaleValue);
                    }, 1f, unBreakFadeDuration).OnComplete(() =>
                    {
                        // When the scale-in ends, the intact mesh is swapped for the breaking
                        // mesh, and the breaking mesh's emission is raised to emissionIntensity.
                        titaniteUnBreakObject.SetActive(false);
                        titaniteBreakObject.SetActive(true);
                        titaniteBreakHelper.InstancedMaterial.SetFloat(TitaniteBreakEmissionIntensity, emissionIntensity);
                    }));
                }
                else
                {
                    _sequence.Append(titaniteUnBreakObject.transform.DOScale(1, unBreakFadeDuration).SetEase(unBreakFadeEase).OnComplete(() =>
                    {
                        titaniteUnBreakObject.SetActive(false);
                        titaniteBreakObject.SetActive(true);
                        titaniteBreakHelper.InstancedMaterial.SetFloat(TitaniteBreakEmissionIntensity, emissionIntensity);
                    }));
                }

                _sequence.Append(titaniteBreakObject.transform.DOShakeRotation(durationShake, strengthShake, vibratoShake, randomnessShake, fadeOutShake, shakeRandomnessMode));

                // Join makes the crack frames run at the same time as the shake, not after it. The
                // crack sound plays when both start.
                _sequence.Join(DOTween.To(() => 0f, value =>
                 {
                     float result = Mathf.Lerp(1, maxFrameCrack, value);
                     _currentFrame = result;
                     titaniteBreakHelper.InstancedMaterial.SetFloat(DisplayFrame, result);
                 }, 1f, titaniteCrackDuration).OnStart(() =>
                 {
                     if (sfxCrack != null && sfxCrack.audioClips.Count > 0) _soundPlayer.PlayThrottledSFXSound(sfxCrack);
                 }));

                _sequence.Append(DOTween.To(() => 0f, value =>
                 {
                     // Continues from maxFrameCrack + 1, so the crack frames are not repeated. For
                     // example, with maxFrameCrack 10 and titaniteBreakMaxFrame 30, the crack
                     // stage shows frames 1–10 and this stage shows frames 11–30.
                     float result = Mathf.Lerp(maxFrameCrack + 1, titaniteBreakMaxFrame, value);
                     _currentFrame = result;
                     titaniteBreakHelper.InstancedMaterial.SetFloat(DisplayFrame, result);
                 }, 1f, titaniteBreakDuration).OnStart(() =>
                 {
                     // Emission drops back to its default as the break stage begins.
                     titaniteBreakHelper.InstancedMaterial.SetFloat(TitaniteBreakEmissionIntensity, emissionIntensityDefault);
                     if (sfxBreak != null && sfxBreak.audioClips.Count > 0) _soundPlayer.PlayThrottledSFXSound(sfxBreak);

                 }));


                float timeScale = 1;
                // Timescale stays 1 when invincibility is at least as long as the sequence; a zero
                // or negative invincibility time also keeps timescale 1.
                if (timeInvincibleHero > 0 && timeInvincibleHero < _sequence.Duration())
                {
                    // For example, a 2 s sequence, 1 s of invincibility and an offset of 1.5 give
                    // 2 / 1 × 1.5 = 3. The effect then plays in about 0.67 s. Mathf.Max keeps the
                    // sequence from being slowed below normal speed.
                    timeScale = Mathf.Max(1, (_sequence.Duration() / timeInvincibleHero) * timeScaleTweenOffset);

                }
                _sequence.timeScale = timeScale;

                _sequence.OnComplete(() =>
                {
                    // Clears the visuals before the object goes back to the pool.
                    Reset();
                    PoolManager.Release(this.gameObject);
                });
            }
        }

        public void KillSequence()
        {
            if (_sequence != null)
            {
                // DOTween's Kill does not complete the sequence by default, so its OnComplete pool
                // release does not run. Setting the field to null makes repeated calls do nothing.
                _sequence.Kill();
                _sequence = null;
            }
        }
        private void Update()
        {
            SetPosition();
        }

        void Reset()
        {
            KillSequence();
            titaniteBreakObject.gameObject.SetActive(false);
            titaniteUnBreakObject.gameObject.SetActive(false);
            _currentFrame = 1;
        }

        private void OnDestroy()
        {
            // The sequence is stopped before the material helpers are disposed, so no tween
            // callback runs afterwards.
            KillSequence();
            if (titaniteBreakHelper != null)
            {
                titaniteBreakHelper.Dispose();
            }
            if (titaniteUnBreakHelper != null)
            {
                titaniteUnBreakHelper.Dispose();
            }
        }

        public void OnMMEvent(MMGameEvent eventType)
        {
            if (eventType.EventName == "ExitArea")
            {
                // Releases the object at once, even mid-animation. Reset kills the sequence first,
                // so its own OnComplete cannot release the object a second time.
                Reset();
                PoolManager.Release(this.gameObject);
            }
        }
    }
}
