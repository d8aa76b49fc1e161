using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A light of a map prop (torch, lamp ...) and the emissive mesh that goes with it. The map
    /// generators switch it by importance; LightEffectManager animates its intensity and colour.
    /// </summary>
    public class LightFXController : MonoBehaviour
    {
        private static readonly int EmissionColorID = Shader.PropertyToID("_EmissionColor");

        [SerializeField] private Light _light;
        [SerializeField] private Renderer _emissiveRenderer;
        [SerializeField] private LightImportance _lightImportance = LightImportance.Normal;

        private float _defaultIntensity = -1f;

        public LightImportance LightImportance => _lightImportance;
        public bool HasLight => _light != null;
        public Light Light => _light;

        /// <summary>
        /// The light's intensity as authored, before any effect changed it.
        /// </summary>
        public float DefaultIntensity
        {
            get
            {
                if (_defaultIntensity < 0) _defaultIntensity = _light != null ? _light.intensity : 0f;
                return _defaultIntensity;
            }
        }

        private void Awake()
        {
            if (_light == null) _light = GetComponentInChildren<Light>(true);
            _ = DefaultIntensity;
        }

        public void TurnOnLight()
        {
            SetOn(true);
        }

        public void TurnOffLight()
        {
            SetOn(false);
        }

        public void SetLightColor(Color lightColor, Color emissionColor)
        {
            if (_light != null) _light.color = lightColor;
            if (_emissiveRenderer != null) _emissiveRenderer.material.SetColor(EmissionColorID, emissionColor);
        }

        private void SetOn(bool on)
        {
            if (_light != null) _light.enabled = on;
        }
    }
}
