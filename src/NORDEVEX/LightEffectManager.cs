/*
 * Animates the intensity of lights found under a map root. InitializeLightEffects gathers the
 * controllers that have a light, gives each a random starting phase and speed, and can recolor
 * them from a palette, either with one color per floor or one per light. Update then sets each
 * intensity from the shared curve, scaled by that light's default intensity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class LightEffectManager : MonoBehaviour, ILightEffectManager
    {
        [Serializable]
        public class LightEffectConfiguration
        {
            public LightEffectID effectID;
            public float cycleDuration;
            public AnimationCurve intensityCurve;
        }

        [Serializable]
        public struct LightColor
        {
            public Color lightColor;
            [ColorUsage(false, true)]
            public Color emissionColor;
        }

        [SerializeField] private Vector2 timescaleModRange = Vector2.one;
        [SerializeField] private bool useSingleColorPerFloor;
        [SerializeField] private bool useRandomLightColors;
        [SerializeField] private List<LightColor> _lightColorPalette;
        [SerializeField] private List<LightEffectConfiguration> _lightEffectConfigurations;
        
        /// <summary>
        /// Rebuilt by InitializeLightEffects and emptied by ClearAllLights; UpdateEffects walks it
        /// each frame.
        /// </summary>
        private List<ManagedLightController> _managedControllers = new List<ManagedLightController>();
        
        class ManagedLightController
        {
            public LightFXController controller;
            public LightEffectConfiguration configuration;
            /// <summary>
            /// timer is the position within one cycle, from 0 to 1; timeScale is cycles per second.
            /// </summary>
            public float timer;
            public float timeScale;
        }
  
        private void Update()
        {
            UpdateEffects();
        }

        public void InitializeLightEffects(Transform mapRoot)
        {
            // Calling again replaces the earlier set of lights rather than adding to it.
            _managedControllers.Clear();
            
            // Only the first configuration is used, and the list must not be empty.
            var lightEffectConfig = _lightEffectConfigurations[0];
            // Picked once here and used only when useSingleColorPerFloor is set.
            var floorLightColor = RGUtility.Pick(_lightColorPalette);

            var lightControllers = mapRoot.GetComponentsInChildren<LightFXController>();
            foreach (var lightController in lightControllers)
            {
                if (!lightController.HasLight)
                    continue;
                
                // Example: cycleDuration 2 and a range of (0.8, 1.2) give 0.4 to 0.6 cycles per
                // second, so a cycle lasts about 1.67 to 2.5 s.
                _managedControllers.Add(new ManagedLightController()
                {
                    controller = lightController, 
                    configuration = lightEffectConfig,
                    timer = UnityEngine.Random.Range(0, 1f),
                    timeScale = (1f / lightEffectConfig.cycleDuration) * UnityEngine.Random.Range(timescaleModRange.x, timescaleModRange.y)
                });

                if (useRandomLightColors)
                {
                    var colorChoice = useSingleColorPerFloor ? floorLightColor : RGUtility.Pick(_lightColorPalette);
                    lightController.SetLightColor(colorChoice.lightColor, colorChoice.emissionColor);
                }
            }
            Debug.Log("LightEffectManager initialize lights: " + _managedControllers.Count);
        }

        public void ClearAllLights()
        {
            _managedControllers.Clear();
        }

        public void UpdateEffects()
        {
            var deltaTime = Time.deltaTime;
            foreach (var lightControoler in _managedControllers)
            {
                lightControoler.timer += deltaTime * lightControoler.timeScale;
                // Wraps to 0 rather than subtracting 1, so any overshoot past 1 is dropped.
                if (lightControoler.timer > 1f)
                {
                    lightControoler.timer = 0;
                }
                lightControoler.controller.Light.intensity =
                    lightControoler.configuration.intensityCurve.Evaluate(lightControoler.timer) * lightControoler.controller.DefaultIntensity;
            }
        }
    }
}
