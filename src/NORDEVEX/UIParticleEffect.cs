/*
 * Runs a simple particle effect in the UI from pooled children made from a prefab. While playing,
 * it spawns particles at rateOverSecond. Each frame it ages every active particle, sets its alpha
 * and scale from curves over its lifetime fraction, and turns it off once its lifetime is over.
 * Start or Play must initialize it before Update does anything. Stop only halts new spawns, and
 * live particles finish their lifetime. The pool only grows, and turned-off entries are used
 * again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX
{
    public class UIParticleEffect : MonoBehaviour
    {
        [SerializeField] private GameObject particlePrefab;
        [SerializeField] private bool alphaOverLifeTime;
        [SerializeField] private AnimationCurve alphaOverLifeTimeCurve;

        [SerializeField] private bool sizeOverLifetime;
        [SerializeField] private AnimationCurve sizeOverLifetimeCurve;
        /// <summary>
        /// When true, each frame moves time on by fixedDeltaTime instead of the real frame time, so
        /// particle timing follows the frame rate.
        /// </summary>
        [SerializeField] private bool useFixedTime = true;
        [SerializeField] private float rateOverSecond = 1;
        [SerializeField] private float particleLifeTime = 1;

        private List<ParticleInfo> _particles = new List<ParticleInfo>();

        private bool _isPlaying;
        private bool _initialized;

        private float _timer;

        /// <summary>
        /// A pool entry: active marks it in use, time is its age and totalTime is its lifetime.
        /// </summary>
        class ParticleInfo
        {
            public GameObject gameObject;
            public Graphic uiGraphic;
            public bool active;
            public float time;
            public float totalTime;
        }

        private void Initialization()
        {
            // The flag only controls whether Update runs; Start or Play sets it.
            if (_initialized)
                return;
            _initialized = true;
        }

        private void Start()
        {
            Initialization();
        }

        private ParticleInfo RetrieveParticle()
        {
            // Returns the first inactive entry it finds. A new instance is made only when every
            // entry is active.
            for (int i = 0; i < _particles.Count; i++)
            {
                ParticleInfo current = _particles[i];
                if (!current.active)
                {
                    return current;
                }
            }

            var newGO = Instantiate(particlePrefab, transform);
            ParticleInfo newParticle = new ParticleInfo()
            {
                gameObject = newGO,
                uiGraphic = newGO.GetComponent<Graphic>(),
                active = false,
                totalTime = particleLifeTime
            };
            newGO.gameObject.SetActive(false);
            _particles.Add(newParticle);

            return newParticle;
        }
        public void Stop()
        {
            _isPlaying = false;
        }
        public void Play()
        {
            Initialization();
            _isPlaying = true;
            // Update does not run on an inactive object, so Play turns it back on.
            if(!gameObject.activeSelf)
                gameObject.SetActive(true);
        }

        private void Update()
        {
            if (!_initialized)
                return;

            float delta = useFixedTime ? Time.fixedDeltaTime : Time.deltaTime;

            if (_isPlaying)
                Emit(delta);

            for (int i = 0; i < _particles.Count; i++)
            {
                ParticleInfo current = _particles[i];
                if (current.active)
                {
                    current.time += delta;
                    // The check uses a strict greater-than, so a particle whose age equals its
                    // lifetime is still drawn that frame.
                    if (current.time > current.totalTime)
                    {
                        current.active = false;
                        current.gameObject.SetActive(false);
                    }
                    else
                    {
                        UpdateParticle(current);
                    }
                }
            }
        }
        private void UpdateParticle(ParticleInfo pi)
        {
            // This guard avoids dividing by zero. Such a particle turns off on the next frame,
            // once its age is above zero.
            if (pi.totalTime == 0)
                return;
            float lf = Mathf.Clamp01(pi.time / pi.totalTime);
            if (alphaOverLifeTime)
            {
                float alfa = alphaOverLifeTimeCurve.Evaluate(lf);
                Color c = pi.uiGraphic.color;
                c.a = alfa;
                pi.uiGraphic.color = c;
            }

            if (sizeOverLifetime)
            {
                float s = sizeOverLifetimeCurve.Evaluate(lf);
                // A curve value of 0 shrinks the particle to nothing.
                pi.uiGraphic.rectTransform.localScale = Vector3.one * s;
            }
        }

        private void Emit(float delta)
        {
            if (rateOverSecond > 0)
            {
                // At most one particle spawns per frame. Example: rate 10 gives a 0.1 s gap, so
                // with a delta of 0.02 one spawns every 5 frames. When delta is larger than the
                // gap, the rate is limited by the frame rate. _timer starts at 0, so the first
                // spawn happens on the first playing frame.
                if (_timer <= 0)
                {
                    ParticleInfo result = RetrieveParticle();
                    result.active = true;
                    result.gameObject.SetActive(true);
                    result.totalTime = particleLifeTime;
                    result.time = 0;
                    float t = (1 / rateOverSecond);
                    _timer = t;
                }
                _timer -= delta;
            }
        }
    }
}
