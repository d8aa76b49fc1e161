/*
 * Drives a slash trail. A single instance of trailPrefab is created on first use, with one
 * InstancedMaterialHelper for each of its renderers, and is then placed from the provider's
 * WeaponTrailInfo. OnTrailActivate positions the trail, resets its material properties and sets
 * isAlive. OnTrailUpdate, called with attack progress, hides the trail before trailStartDelay and
 * stops it at trailEndEarly; otherwise it sweeps the rotation along an animation curve and writes
 * curve-driven material progress. OnTrailStop either tweens the configured material property to
 * zero with DOTween and hides the trail when the tween completes, or hides it at once.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    public class SlashTrailBehavior : TrailBehavior
    {
        /// <summary>
        /// Instantiated without a parent and reused across activations; OnDestroy destroys it.
        /// </summary>
        [SerializeField] private GameObject trailPrefab;

        [Header("Curve")]
        [SerializeField] private AnimationCurve animationCurve;
        [SerializeField] private float curveRemapMin;
        [SerializeField] private float curveRemapMax = 1.0f;
        [Header("Orientation")]
        [SerializeField] private Vector3 rotationAxis = new Vector3(1.0f, 0.0f, 0.0f);
        /// <summary>
        /// Only the Y of pivotTranslation is read and it is always added as a vertical offset;
        /// customPivot also adds direction * forwardOffset.
        /// </summary>
        [SerializeField] private bool customPivot;
        [SerializeField] private Vector3 pivotTranslation;
        [SerializeField] private float forwardOffset = 0.0f; // offset from the spireweapons transform to add the x and z translations of the trailprefab
        /// <summary>
        /// When set, OnTrailUpdate copies info.scale every frame, including a scale of 0, which
        /// activation skips.
        /// </summary>
        [SerializeField] private bool updateTrailScale;
        /// <summary>
        /// Adds the fixed eulerRotation after the provider rotation and the curve sweep.
        /// </summary>
        [SerializeField] private bool applyRotation;
        [SerializeField] private Vector3 eulerRotation;
        
        [Header("Material Progress")]
        [SerializeField] private bool applyMaterialProgress;
        [SerializeField] private List<MaterialProgressInfo> materialProgressData;
        
        /// <summary>
        /// One material vector property driven by its own curve. Each update copies the initial
        /// value and replaces only its z component with the remapped curve value, so the other
        /// three components stay fixed.
        /// </summary>
        [Serializable]
        public class MaterialProgressInfo
        {
            public AnimationCurve materialProgressCurve;
            public float curveRemapMin;
            public float curveRemapMax = 1.0f;
            public string materialProgressProperty = "_MaskTex_ST";
            public Vector4 materialProgressInitialValue = new Vector4(-1.0f, 1.0f, 1.0f, 0.0f);
        }

        /// <summary>
        /// One helper per renderer in the trail instance, filled when the instance is created and
        /// disposed in OnDestroy.
        /// </summary>
        private List<InstancedMaterialHelper> _materialHelpers = new List<InstancedMaterialHelper>();
        public List<InstancedMaterialHelper> MaterialHelpers => _materialHelpers;
        /// <summary>
        /// Fade tweens from the last OnTrailStop. They are killed on the next activation, so a
        /// running fade cannot zero the freshly reset property or hide the reactivated trail.
        /// </summary>
        private List<Tween> _fadeTweens = new List<Tween>();

        private Transform _trailTransform;
        private Renderer _renderer;
        private Tween _fadeTween;
        /// <summary>
        /// Set by OnTrailActivate; OnTrailUpdate and OnTrailStop do nothing without it, and only
        /// the fading stop path clears it.
        /// </summary>
        private bool isAlive = false;

        /// <summary>
        /// Creates the instance ahead of activation and leaves it inactive, whether or not it
        /// already existed.
        /// </summary>
        public void TryInitializeMaterials()
        {
            //Create the PS so we can edit the values in the unity editor
            if (_trailTransform == null)
            {
                _trailTransform = Instantiate(trailPrefab).transform;
                InitializeMaterials(_trailTransform);
            }

            _trailTransform.gameObject.SetActive(false);
        }
        
        public override void OnTrailActivate()
        {
            WeaponTrailInfo info = _provider.GetTrailInfo();

            //Create the PS if there's none
            if (_trailTransform == null)
            {
                _trailTransform = Instantiate(trailPrefab).transform;
                InitializeMaterials(_trailTransform);
            }

            //ignore this if it's 0. Just use the scale defined in the prefab
            if (info.scale != 0.0f)
            {
                var localScale = info.scale;
                _trailTransform.gameObject.transform.localScale = Vector3.one * localScale;
            }

            _trailTransform.gameObject.SetActive(true);
            // Offset example: direction (0,0,1), forwardOffset 0.5 and pivot Y 1 give (0,1,0.5)
            // with customPivot and (0,1,0) without it. Direction is not normalized, so its length
            // scales the forward part.
            var customPivotApplied = customPivot
                ? info.direction * forwardOffset + new Vector3(0.0f, pivotTranslation.y, 0.0f)
                : new Vector3(0.0f, pivotTranslation.y, 0.0f);
            _trailTransform.position = info.position + customPivotApplied;
            
            // No curve sweep is applied here; the first OnTrailUpdate adds it.
            _trailTransform.rotation = info.rotation
                                     * (applyRotation 
                                         ? Quaternion.Euler(eulerRotation) 
                                         : Quaternion.identity);

            // Both limits are progress fractions and are clamped to 0..1 on each activation,
            // keeping the comparisons in OnTrailUpdate in range.
            trailStartDelay = Math.Clamp(trailStartDelay, 0.0f, 1.0f);
            trailEndEarly = Math.Clamp(trailEndEarly, 0.0f, 1.0f);

            isAlive = true;
            if (enableMaterialControl)
            {
                // Kill(false) stops the tweens without completing them, so HideTrail from their
                // OnComplete does not run.
                _fadeTweens.ForEach(t =>t.Kill(false));
                _fadeTweens.Clear();
                ConfigureMaterial(_trailTransform);
            }
            // A hidden trail is fully set up and marked alive but left inactive; stop and update
            // return early for it.
            if (isHidden)
            {
                _trailTransform.gameObject.SetActive(false);
            }
        }

        public override void OnTrailStop()
        {
            if (isHidden) return;

            if (_trailTransform && isAlive)
            {
                // Fading needs both material control and a positive duration; the trail stays
                // visible until the tween finishes.
                if (enableMaterialControl && materialConfiguration.fadeDuration > 0.0f)
                {
                    isAlive = false;
                    DoFade(_renderer);
                }
                else
                {
                    _trailTransform.gameObject.SetActive(false);
                }
            }
        }

        public override void OnTrailUpdate(AttackState attackState, float progress)
        {
            if (isHidden) return;

            if (_trailTransform && isAlive)
            {
                // Example with trailStartDelay 0.2 and trailEndEarly 0.8: progress 0.1 hides the
                // trail, 0.5 shows and sweeps it, and 0.8 or more calls OnTrailStop. A
                // trailEndEarly of 0 disables the early stop.
                if (progress < trailStartDelay)
                {
                    _trailTransform.gameObject.SetActive(false);
                    return;
                }
                else if (trailEndEarly > 0.0f && progress >= trailEndEarly)
                {
                    OnTrailStop();
                    return;
                }
                // Re-enabled each frame because the delay branch may have hidden it.
                _trailTransform.gameObject.SetActive(true);
                var remapValue = animationCurve.Evaluate(progress);
                var t = Mathf.Lerp(curveRemapMin, curveRemapMax, remapValue);
                
                // Trail info is re-read every frame so the trail follows the weapon.
                var info = _provider.GetTrailInfo();
                var toRotate = rotationAxis * t;
                
                var customPivotApplied = customPivot
                    ? info.direction * forwardOffset + new Vector3(0.0f, pivotTranslation.y, 0.0f)
                    : new Vector3(0.0f, pivotTranslation.y, 0.0f);
                
                _trailTransform.position = info.position + customPivotApplied;
                
                // Order matters: the provider rotation comes first, then the curve sweep in that
                // frame, then the fixed eulerRotation.
                _trailTransform.rotation = info.rotation
                                         * Quaternion.Euler(toRotate)
                                         * (applyRotation 
                                             ? Quaternion.Euler(eulerRotation) 
                                             : Quaternion.identity);
                if (updateTrailScale)
                {
                    _trailTransform.gameObject.transform.localScale = Vector3.one * info.scale;
                }
                
                if (applyMaterialProgress)
                {
                    // Example with the default entry values and a curve value of 0.25 remapped
                    // over 0..1: the vector written is (-1, 1, 0.25, 0). Entries sharing a
                    // property name overwrite each other, and the last one wins.
                    foreach (var i in materialProgressData)
                    {
                        var remapValue2 = i.materialProgressCurve.Evaluate(progress);
                        var progressT = Mathf.Lerp(i.curveRemapMin, i.curveRemapMax, remapValue2);

                        var progressData = i.materialProgressInitialValue;
                        progressData.z = progressT;
                        foreach (var m in _materialHelpers)
                        {
                            m.InstancedMaterial.SetVector(i.materialProgressProperty,progressData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Destroys the unparented instance, which would otherwise outlive this component, and
        /// disposes the material helpers.
        /// </summary>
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
            // Adds one helper per renderer found on the instance and its children; the helpers
            // stay in _materialHelpers until OnDestroy clears them.
            var renderers = trailTf.GetComponentsInChildren<Renderer>();
            foreach (var r in renderers)
            {
                _materialHelpers.Add(new InstancedMaterialHelper(r));
            }
        }

        /// <summary>
        /// Resets the faded property to its start value. A vector property gets vectorMask scaled
        /// by initialValue, so mask (0,0,0,1) with 0.8 gives (0,0,0,0.8); a float property gets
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

                if (applyMaterialProgress)
                {
                    foreach (var i in materialProgressData)
                    {
                        m.InstancedMaterial.SetVector(i.materialProgressProperty, i.materialProgressInitialValue);
                    }
                }
            }
        }

        /// <summary>
        /// Tweens the same property towards zero with an OutExpo ease, one tween per helper, and
        /// each tween calls HideTrail when it finishes.
        /// </summary>
        private void DoFade(Renderer renderer)
        {
            foreach (var m in _materialHelpers)
            {
                if (materialConfiguration.isVectorProperty)
                {
                    var tween = m.InstancedMaterial
                        .DOVector(materialConfiguration.vectorMask * 0f, materialConfiguration.propertyName,
                            materialConfiguration.fadeDuration)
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
        /// The null check covers a tween completing after OnDestroy cleared the reference.
        /// </summary>
        void HideTrail()
        {
            if (_trailTransform != null)
                _trailTransform.gameObject.SetActive(false);
        }
    }
}
