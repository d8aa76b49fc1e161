/*
 * Animates a lightning effect drawn by several renderers by driving shader properties on each
 * renderer's InstancedMaterialHelper, sized by the distance from Source to Target. OnStart must
 * run before OnUpdate: it wraps each renderer in a helper once, then resets the throw, age and
 * retract properties and scales the material's vector by that distance. OnUpdate builds a DOTween
 * sequence of three tweens whose durations grow with the distance; each tween stores its progress
 * in a field and a handler maps it through a curve onto every material. OnDestroy disposes the
 * helpers.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public class WandLightningController : MonoBehaviour
    {
        /// <summary>
        /// Helpers are matched to renderers by index, so the count and order of this list must not
        /// change after the first OnStart.
        /// </summary>
        [SerializeField] private List<Renderer> lightningRenderers = new List<Renderer>();

        [SerializeField] private float throwDuration = 0.3f;
        [SerializeField] private float impactDuration = 0.15f;
        [SerializeField] private float alphaDuration = 0.2f;
        [SerializeField] private float retractDuration = 0.3f;

        [SerializeField] private float targetThrow = 1.0f;
        [SerializeField] private float targetAlpha = 1.0f;
        [SerializeField] private float targetRetract = 1.0f;

        [SerializeField] private float alphaPosition = 0.2f;
        [SerializeField] private float scaleDistanceMatZ = 0.1f;
        [SerializeField] private float scaleDistanceMatX = 0.07f;
        /// <summary>
        /// Multiplies every tween duration: a length of 10 gives 10 * 0.15 = 1.5, so a
        /// throwDuration of 0.3 becomes 0.45 seconds.
        /// </summary>
        [SerializeField] private float speedPerLength = 0.15f;

        [SerializeField] private bool enableWidthLength = true;
        [SerializeField] private bool useMaxAlphaDuration = true;


        [SerializeField] private string throwName = "_Throw";
        [SerializeField] private string alphaName = "_Age";
        [SerializeField] private string retractName = "_Retract";
        [SerializeField] private string vectorScale = "_VectorScale";
        [SerializeField] private string random = "_Random";
        [SerializeField] private string widthLength = "_WidthLength";

        [SerializeField] private AnimationCurve throwCurve;
        [SerializeField] private AnimationCurve retractCurve;
        [SerializeField] private AnimationCurve alphaCurve;
        /// <summary>
        /// Only read when useMaxAlphaDuration is set; left at 0, the fade tween then has zero
        /// duration.
        /// </summary>
        [SerializeField] private float maxAlphaDuration;

        public Vector3 Source { get; set; }
        public Vector3 Target { get; set; }

        private float length;
        public float ScaleLengthSpeed => length * speedPerLength;

        private List<InstancedMaterialHelper> _materialHelpers = new List<InstancedMaterialHelper>();

        public float ImpactDuration => impactDuration;

        public void OnStart(bool first)
        {
            OnInitialize();
            OnSetup(first);
        }

        void OnInitialize()
        {
            // Helpers are built only on the first call, so later OnStart calls reuse them; a
            // renderer added afterwards has no helper and indexing it would throw.
            if (_materialHelpers.Count == 0)
            {
                for (int i = 0; i < lightningRenderers.Count; i++)
                {
                    _materialHelpers.Add(new InstancedMaterialHelper(lightningRenderers[i]));
                }
            }
        }

        void OnSetup(bool first)
        {
            elapsedTimeThrow = 0f;
            elapsedFadeOut = 0f;
            elapsedRetract = 0f;

            // Source and Target must be set before OnStart; the length stays fixed until the next
            // OnStart, so moving them later does not rescale the effect.
            length = Vector3.Distance(Source, Target);

            for (int i = 0; i < lightningRenderers.Count; i++)
            {
                if (enableWidthLength)
                {
                    _materialHelpers[i].InstancedMaterial.SetFloat(widthLength, first ? 1.0f : -1.0f);
                }

                _materialHelpers[i].InstancedMaterial.SetFloat(throwName, 0f);
                _materialHelpers[i].InstancedMaterial.SetFloat(alphaName, 0f);
                _materialHelpers[i].InstancedMaterial.SetFloat(retractName, 0f);

                // Reading the vector first keeps its y and w components; only x and z are
                // replaced.
                Vector4 vectorMat = _materialHelpers[i].InstancedMaterial.GetVector(vectorScale);
                // With a length of 10, z becomes 1.0 and x becomes 0.7.
                vectorMat.z = length * scaleDistanceMatZ;
                vectorMat.x = length * scaleDistanceMatX;
                _materialHelpers[i].InstancedMaterial.SetVector(vectorScale, vectorMat);

                // Each renderer gets its own offset in [-0.2, 0.2], so several bolts in one effect
                // do not look identical.
                _materialHelpers[i].InstancedMaterial.SetFloat(random, Random.Range(-0.2f, 0.2f));
            }
        }

        /// <summary>
        /// Throw and retract start together at time 0; the fade is inserted at alphaPosition
        /// seconds, which is not scaled by length. Each call makes a new sequence, and overlapping
        /// sequences write the same elapsed fields.
        /// </summary>
        public Sequence OnUpdate()
        {
            Sequence sequence = DOTween.Sequence();

            // The getter always returns 0, so each tween runs from 0 to its target whatever the
            // field held before.
            sequence.Append(DOTween.To(() => 0f,
                x =>
                {
                    elapsedTimeThrow = x;
                    HandleThrow();
                }, targetThrow, throwDuration * ScaleLengthSpeed));
            sequence.Insert(0f,
                DOTween.To(() => 0f,
                    x =>
                    {
                        elapsedRetract = x;
                        HandleRetract();
                    }, targetRetract, retractDuration * ScaleLengthSpeed)
            );
            // With a length of 10 and an alphaDuration of 0.2, the fade lasts min(0.3,
            // maxAlphaDuration) when capped.
            sequence.Insert(alphaPosition, DOTween.To(() => 0f,
                x =>
                {
                    elapsedFadeOut = x;
                    HandleFadeOut();
                }, targetAlpha,
                useMaxAlphaDuration
                    ? math.min(alphaDuration * ScaleLengthSpeed, maxAlphaDuration)
                    : alphaDuration * ScaleLengthSpeed
            ));

            return sequence;
        }

        private float elapsedTimeThrow;

        void HandleThrow()
        {
            for (int i = 0; i < lightningRenderers.Count; i++)
            {
                // The divisor must match the end value passed to the throw tween in OnUpdate.
                var t = math.saturate(elapsedTimeThrow / targetThrow);
                var value = throwCurve.Evaluate(t);

                _materialHelpers[i].InstancedMaterial.SetFloat(throwName, value * targetThrow);
            }
        }

        private float elapsedRetract;

        void HandleRetract()
        {
            for (int i = 0; i < lightningRenderers.Count; i++)
            {
                // Normalizes progress to 0..1 before sampling the curve, then scales the result
                // back up to targetRetract.
                var t = math.saturate(elapsedRetract / targetRetract);
                var value = retractCurve.Evaluate(t);

                _materialHelpers[i].InstancedMaterial.SetFloat(retractName, value * targetRetract);
            }
        }

        private float elapsedFadeOut;

        void HandleFadeOut()
        {
            for (int i = 0; i < lightningRenderers.Count; i++)
            {
                // The divisor must match the end value passed to the fade tween in OnUpdate.
                var t = math.saturate(elapsedFadeOut / targetAlpha);
                var value = alphaCurve.Evaluate(t);
                _materialHelpers[i].InstancedMaterial.SetFloat(alphaName, value * targetAlpha);
            }
        }

        void OnDestroy()
        {
            // Disposes every helper built in OnInitialize once the component is destroyed.
            _materialHelpers.ForEach(x => x.Dispose());
        }
    }
}
