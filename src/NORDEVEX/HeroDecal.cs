/*
 * Projects a decal that fades in and can also drive an emission value, both through one vector on
 * a per-instance material copy. Show turns the projector on only after the game has started,
 * enables the effect in the feature manager and restarts both animations. While showing, Update
 * writes the fade progress to the vector's x and the emission level to its y, and sends the vector
 * as "_HybridScaleVector". Hide turns the projector off, disables the effect in the feature
 * manager and zeroes the vector. Awake must run first, since it resolves the services and creates
 * the material the other methods use.
 */
using UnityEngine.Rendering.Universal;
using Unity.Mathematics;
using UnityEngine;
using NORDEVEX;
using VContainer;

namespace NORDEVEX
{
    public class HeroDecal : VisualEffect, IFeatureInstance
    {
        [SerializeField] private Material _material;

        [Header("Decal Effect")]
        public float fadeInDuration;
        public bool isEmission;

        public EmissionType _emissionType;
        public float emissDuration;
        public Vector2 pulseValue;

        private float pulseDirection = 1;
        private bool isReady;
        private bool emissDone;
        private bool isShowing;

        private IGameStateProvider _gameStateProvider;
        private IFeatureManager _featureManager;
        private float timer;

        private float emissTimer;

        private DecalProjector _decalProjector = null;
        private Material _decalMat;
        private Vector4 _hybridVector = Vector4.zero;

        #region Mono and Dispose
        private void Awake()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _featureManager = CoreLifetimeScope.SharedContainer.Resolve<IFeatureManager>();

            if (_decalMat == null)
            {
                // Every write goes to this copy, so the shared material asset and other decals
                // never change; OnDestroy destroys the copy.
                _decalMat = Instantiate(_material);
            }

            if (_decalProjector == null)
            {
                // The projector must be on the same GameObject, and it stays off until Show.
                _decalProjector = GetComponent<DecalProjector>();
                _decalProjector.material = _decalMat;
                _decalProjector.enabled = false;
            }

            // Both timers count down from their durations, and the animations read how much time
            // has passed from them.
            timer = fadeInDuration;
            emissTimer = emissDuration;
        }

        private void OnDestroy()
        {
            // Hide does nothing unless the decal is showing, so only a visible decal is disabled
            // in the feature manager here.
            Hide();

            if (_decalMat != null)
            {
                Destroy(_decalMat);
                _decalMat = null;
            }
        }
        #endregion

        public override void Hide()
        {
            // This guard stops the feature manager from getting Disable twice for one Show.
            if (!isShowing)
                return;
            _decalProjector.enabled = false;
            isShowing = false;
            _featureManager.Disable(this);
            ResetDecalMat();
        }

        public override void Show()
        {
            // A Show call made before the game starts is dropped and not queued, so it must be
            // called again later.
            if (!_gameStateProvider.IsGameStarted)
                return;
            if (isShowing)
                return;
            _featureManager.Enable(this);
            // Each Show starts the fade and emission again from zero.
            ResetDecalMat();
            _decalProjector.enabled = true;
            isShowing = true;
        }

        public void Update()
        {
            if (!isShowing)
                return;

            float dt = Time.deltaTime;

            // Emission runs on its own, not waiting for the fade-in. Pulsing only sets emissDone
            // when emissDuration is zero or less, so otherwise it runs until Hide.
            if (isEmission && !emissDone)
            {
                switch (_emissionType)
                {
                    case EmissionType.None:
                        SetEmission(0);
                        emissDone = true;
                        break;
                    case EmissionType.Immediately:
                        SetEmission(1);
                        emissDone = true;
                        break;
                    case EmissionType.FadeIn:
                        // Example: with emissDuration 2, after 0.5 s emissTimer is 1.5 and
                        // emission is 0.25. Once the timer reaches zero, the else branch sets
                        // exactly 1.
                        if (emissDuration > 0 && emissTimer > 0)
                        {
                            emissTimer -= dt;
                            DecalEmissFadeIn();
                        }
                        else
                        {
                            SetEmission(1);
                            emissDone = true;
                        }
                        break;
                    case EmissionType.Pulsing:
                        DecalEmissPulse(dt);
                        break;
                }
            }

            // When the fade ends, x keeps its last value. The frame that takes the timer below
            // zero clamps s to 1, which writes x = 1.
            if (isReady)
                return;

            if (timer > 0 && fadeInDuration > 0)
            {
                timer -= dt;
                DecalFadeIn();
            }
            else
            {
                isReady = true;
            }
        }

        public override Vector3 Size
        {
            get => _decalProjector.size;
            set => _decalProjector.size = value;
        }

        public override bool Showing
        {
            get => isShowing;
        }

        private void SetEmission(float value)
        {
            // Only y changes, so the current fade in x is kept.
            _hybridVector.y = value;
            _decalMat.SetVector("_HybridScaleVector", _hybridVector);
        }

        #region Decal Effect
        private void DecalEmissFadeIn()
        {
            // s is the part of emissDuration that has passed, so lerp(0, 1, s) is just s.
            float s = math.clamp(1f - emissTimer / emissDuration, 0.0f, 1.0f);
            float f = math.lerp(0, 1, s);
            SetEmission(f);
        }

        private void DecalEmissPulse(float deltaTime)
        {
            // With a duration of zero the division below is skipped. Emission stays at its last
            // value, which is 0 after a reset.
            if (emissDuration <= 0)
            {
                emissDone = true;
                return;
            }

            emissTimer -= deltaTime;
            if (emissTimer >= 0)
            {
                // Direction 1 moves from pulseValue.x to pulseValue.y and -1 moves back. Example:
                // pulseValue (0.2, 1), duration 1, 0.25 s into a rising half gives s 0.25 and
                // emission 0.4.
                float s = pulseDirection == 1 ? math.clamp(1f - emissTimer / emissDuration, 0.0f, 1.0f) : math.clamp(emissTimer / emissDuration, 0.0f, 1.0f);
                float f = math.lerp(pulseValue.x, pulseValue.y, s);
                SetEmission(f);
            }
            else
            {
                // On the frame where the timer runs out, no emission is written; the direction
                // flips and the timer refills. ResetDecalMat does not reset pulseDirection, so a
                // new Show can start on a falling half.
                pulseDirection *= -1;
                emissTimer = emissDuration;
            }
        }

        private void DecalFadeIn()
        {
            // x goes from 0 when shown to 1 when fadeInDuration has passed.
            float s = math.clamp(1f - timer / fadeInDuration, 0.0f, 1.0f);
            _hybridVector.x = math.lerp(0, 1, s);
            _decalMat.SetVector("_HybridScaleVector", _hybridVector);
        }
        #endregion

        #region Material Utils
        void ResetDecalMat()
        {
            // Hide calls this too, so a hidden decal's material is left with x and y at zero.
            isReady = false;
            emissDone = false;
            timer = fadeInDuration;
            emissTimer = emissDuration;
            _hybridVector.x = 0f;
            _hybridVector.y = 0f;
            _decalMat.SetVector("_HybridScaleVector", _hybridVector);
        }
        #endregion

        /// <summary>
        /// The Unity instance ID names this decal in the feature manager.
        /// </summary>
        int IFeatureInstance.GetUniqueID() => GetInstanceID();
        FeatureType IFeatureInstance.GetFeatureType() => FeatureType.Other;
    }
}
