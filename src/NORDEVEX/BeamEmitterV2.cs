using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Beam visual drawn from this transform to BeamTarget (a child, so it must be placed again
    /// after the emitter moves). Line widths follow widthCurve over BeamDuration; the particle
    /// systems along the beam can stop emitting while the lines live on.
    /// </summary>
    public class BeamEmitterV2 : MonoBehaviour
    {
        [SerializeField] private Transform beamTarget;
        [SerializeField] private List<LineRenderer> lines = new List<LineRenderer>();
        [SerializeField] private float width = 1f;
        [SerializeField] private AnimationCurve widthCurve = AnimationCurve.Constant(0f, 1f, 1f);
        [SerializeField] private List<ParticleSystem> particles = new List<ParticleSystem>();

        private float _elapsedTime;
        private bool _enableParticleEmission = true;

        public Transform BeamTarget => beamTarget;

        public float BeamDuration { get; set; } = 1f;

        public bool EnableParticleEmission
        {
            get => _enableParticleEmission;
            set
            {
                _enableParticleEmission = value;
                foreach (var particle in particles)
                {
                    var emission = particle.emission;
                    emission.enabled = value;
                }
            }
        }

        private void Update()
        {
            _elapsedTime += Time.deltaTime;
            UpdateBeam();
        }

        public void UpdateBeam()
        {
            var t = BeamDuration > 0f ? Mathf.Clamp01(_elapsedTime / BeamDuration) : 1f;
            foreach (var line in lines)
            {
                line.useWorldSpace = true;
                line.SetPosition(0, transform.position);
                line.SetPosition(1, beamTarget.position);
                line.widthMultiplier = width * widthCurve.Evaluate(t);
            }
        }
    }
}
