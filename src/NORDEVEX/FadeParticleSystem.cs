/*
 * Scales a ParticleSystem's emission rate and color-over-lifetime alpha by a percentage, and can
 * restore both later. The type field picks which of the two are touched, and either or both may be
 * set. Start caches the constant emission rate and the gradient. FadeParticle and ResetFireVFX
 * work from those cached values, so they give their intended result only after Start has run.
 */
using UnityEngine;

namespace NORDEVEX
{
    public class FadeParticleSystem : MonoBehaviour
    {
        public FadeParticleSystemType type;
        private float _startEmission;
        /// <summary>
        /// MinMaxGradient is a struct, so this holds a copy of the gradient as it was at Start.
        /// </summary>
        private ParticleSystem.MinMaxGradient _gradient; 
        void Start()
        {
            GetDefaultValue();
        }

        private void GetDefaultValue()
        {
            if (type.HasFlag(FadeParticleSystemType.Emission))
            {
                var emission = transform.GetComponent<ParticleSystem>().emission;
                // Only the constant value of rateOverTime is read, so a curve-based rate is cached
                // as that constant.
                _startEmission = emission.rateOverTime.constant;
            }

            if (type.HasFlag(FadeParticleSystemType.ColorOverLifeTime))
            {
                var colorModule = transform.GetComponent<ParticleSystem>().colorOverLifetime;
                var gradient = colorModule.color;
                _gradient = gradient;
            }
        }
        public void ResetFireVFX()
        {
            if (type.HasFlag(FadeParticleSystemType.Emission))
            {
                transform.GetComponent<ParticleSystem>().SetEmissionRateOverTime(_startEmission);
            }

            if (type.HasFlag(FadeParticleSystemType.ColorOverLifeTime))
            {
                var particle = transform.GetComponent<ParticleSystem>();
                var colorModule = particle.colorOverLifetime;
                // The gradient is put back only when the module is enabled and its current mode is
                // not RandomColor. In every other case the color module is left as it is.
                if (particle.colorOverLifetime.enabled) {
                    if (colorModule.color.mode != ParticleSystemGradientMode.RandomColor) {
                        colorModule.color = _gradient;
                    }
                }
            }
        }
        public void FadeParticle(float percent)
        {
            if (type.HasFlag(FadeParticleSystemType.Emission))
            {
                var parentEmmision = transform.GetComponent<ParticleSystem>();
                // The rate is the cached start rate times percent. With a start rate of 40 and
                // percent 0.25 the rate is 10.
                parentEmmision.SetEmissionRateOverTime(percent * _startEmission);
            }

            if (type.HasFlag(FadeParticleSystemType.ColorOverLifeTime))
            {
                var parent = transform.GetComponent<ParticleSystem>();
                parent.SetAlphaColorOverLifetime(percent);
            }
        }

    
    }
}
