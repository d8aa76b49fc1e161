/*
 * Switches the main light between its scene values and dimmer deferred-mode values whenever the
 * game's graphic quality changes, and reports the new mode through OnChangeDeferredRenderMode.
 * Start records the light's original intensity and shadow strength before subscribing, so
 * SetLowQuality can restore them later. OnDestroy removes the subscription from the game manager.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    public class DeferredRenderMode : MonoBehaviour, IDeferredRender
    {
        [SerializeField] private Light mainLight;
        [SerializeField] private float mainLightIntensityDeferred = .35f;
        [SerializeField] private float mainLightShadowStrengthDeferred = .5f;

        /// <summary>
        /// Quality at or above this level selects the deferred values; lower levels restore the
        /// recorded defaults. The comparison uses the enum's underlying order.
        /// </summary>
        [SerializeField] private GraphicQuality activatedAtGraphicQuality = GraphicQuality.High;
        
        /// <summary>
        /// Starts false and changes only on a quality-change event, so it stays false until the
        /// first such event even if quality is already high.
        /// </summary>
        private bool isDeferredMode = false;
        public bool IsDeferredMode => isDeferredMode;
        
        private float defaultIntensity;
        private float defaultShadowStrength;

        /// <summary>
        /// Public delegate field, invoked with true after the deferred values are applied and with
        /// false after the defaults are restored.
        /// </summary>
        public Action<bool> OnChangeDeferredRenderMode;
        
        private void Start()
        {
            defaultIntensity = mainLight.intensity;
            defaultShadowStrength = mainLight.shadowStrength;
            
            TAGameManager.Instance.eventGraphicQualityChanged += ActiveDeferredRenderMode;
        }

        private void ActiveDeferredRenderMode()
        {
            if (TAGameManager.Instance.CurrentGraphicQuality < activatedAtGraphicQuality)
            {
                SetLowQuality();
                return;
            }
            SetHighQuality();
        }

        private void SetLowQuality()
        {
            mainLight.intensity = defaultIntensity;
            mainLight.shadowStrength = defaultShadowStrength;
            isDeferredMode = false;
            OnChangeDeferredRenderMode?.Invoke(isDeferredMode);
            Debug.Log("Deferred Render Mode: Set Low Quality");
        }

        private void SetHighQuality()
        {
            mainLight.intensity = mainLightIntensityDeferred;
            mainLight.shadowStrength = mainLightShadowStrengthDeferred;
            isDeferredMode = true;
            OnChangeDeferredRenderMode?.Invoke(isDeferredMode);
            Debug.Log("Deferred Render Mode: Set High Quality");
        }

        private void OnDestroy()
        {
            TAGameManager.Instance.eventGraphicQualityChanged -= ActiveDeferredRenderMode;
        }
    }
}
