/*
 * Drives a thrust trail. A single instance of trailPrefab is created on first activation, with one
 * InstancedMaterialHelper per renderer, and is kept at the weapon's trail position pushed
 * forwardOffset along its direction, with the weapon's rotation. OnTrailActivate shows the trail
 * and resets the configured material property, and OnTrailUpdate re-places it on every call while
 * the instance exists. OnTrailStop either tweens the property to zero and hides the trail when the
 * tween completes, or hides it at once.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    public class ThrustTrailBehavior : TrailBehavior
    {
        /// <summary>
        /// Instantiated without a parent and reused; OnDestroy destroys it.
        /// </summary>
        [SerializeField] private GameObject trailPrefab;
        [SerializeField] private float forwardOffset; // offset from the spireweapons transform to add the x and z translations of the trailprefab
        
        private Transform _trailTransform;
        /// <summary>
        /// Killed on the next activation, so an old fade cannot zero the reset property or hide the
        /// new trail.
        /// </summary>
        private List<Tween> _fadeTweens = new List<Tween>();
        private List<InstancedMaterialHelper> _materialHelpers = new List<InstancedMaterialHelper>();

        public override void OnTrailActivate()
        {
            WeaponTrailInfo info = _provider.GetTrailInfo();

            //Create the PS if there's none
            if(_trailTransform == null)
            {
                _trailTransform = Instantiate(trailPrefab).transform;
                InitializeMaterials(_trailTransform);
            }

            _trailTransform.gameObject.SetActive(true);

            var position = info.position;
            // Direction is normalized, so only forwardOffset sets the distance: direction (0,0,2)
            // with an offset of 0.5 moves the trail 0.5 units along +Z.
            _trailTransform.position = position + info.direction.normalized * forwardOffset;
            _trailTransform.rotation = info.rotation;
            
            if(enableMaterialControl)
            {
                // Kill(false) ends the tweens without running their OnComplete HideTrail.
                _fadeTweens.ForEach(t => t.Kill(false));
                _fadeTweens.Clear();
                ConfigureMaterial(_trailTransform);
            }
        }

        public override void OnTrailStop()
        {
            // There is no alive flag here; stop and update act whenever the instance exists, even
            // when it is inactive.
            if (_trailTransform)
            {
                if (enableMaterialControl && materialConfiguration.fadeDuration > 0.0f)
                {
                    DoFade();
                }
                else
                {
                    _trailTransform.gameObject.SetActive(false);
                }
            }
        }

        public override void OnTrailUpdate(AttackState attackState, float progress)
        {
            // Follows the weapon on each call; there is no progress-based delay, sweep or early
            // stop.
            if (_trailTransform)
            {
                var info = _provider.GetTrailInfo();
                var position = info.position;
                _trailTransform.position = position + info.direction.normalized * forwardOffset;
                _trailTransform.rotation = info.rotation;
            }
        }

        void OnDestroy()
        {
            if(_trailTransform)
            {
                Destroy(_trailTransform.gameObject);
                _trailTransform = null;
            }
            _materialHelpers.ForEach(x => x.Dispose());
            _materialHelpers.Clear();
        }

        private void InitializeMaterials(Transform trailTf)
        {
            var renderers = trailTf.GetComponentsInChildren<Renderer>();
            foreach (var r in renderers)
            {
                _materialHelpers.Add(new InstancedMaterialHelper(r));
            }
        }

        /// <summary>
        /// Vector properties start at vectorMask scaled by initialValue; float properties start at
        /// initialValue.
        /// </summary>
        private void ConfigureMaterial(Transform trailTf)
        {
            foreach (var m in _materialHelpers)
            {
                if (materialConfiguration.isVectorProperty)
                {
                    m.InstancedMaterial.SetVector(materialConfiguration.propertyName,
                            materialConfiguration.vectorMask * materialConfiguration.initialValue);
                }
                else
                {
                    m.InstancedMaterial.SetFloat(materialConfiguration.propertyName,
                        materialConfiguration.initialValue);
                }
            }
        }

        /// <summary>
        /// Each helper gets its own OutExpo tween to zero over fadeDuration, and each tween hides
        /// the trail when it completes.
        /// </summary>
        private void DoFade()
        {
            foreach (var m in _materialHelpers)
            {
                if (materialConfiguration.isVectorProperty)
                {
                    var tween = m.InstancedMaterial
                    .DOVector(materialConfiguration.vectorMask * 0f, materialConfiguration.propertyName, materialConfiguration.fadeDuration)
                    .SetEase(Ease.OutExpo)
                    .OnComplete(HideTrail);
                    _fadeTweens.Add(tween);
                }
                else
                {
                    var tween = m.InstancedMaterial
                        .DOFloat(0.0f, materialConfiguration.propertyName, materialConfiguration.fadeDuration)
                        .SetEase(Ease.OutExpo)
                        .OnComplete(HideTrail);
                    _fadeTweens.Add(tween);
                }
            }
        }

        /// <summary>
        /// The null check covers a completion that arrives after OnDestroy.
        /// </summary>
        void HideTrail()
        {
            if (_trailTransform != null)
                _trailTransform.gameObject.SetActive(false);
        }
    }
}
