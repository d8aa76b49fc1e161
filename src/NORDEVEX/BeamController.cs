/*
 * Animates one pooled beam made of several line renderers. StartBeam stores follow settings, pins
 * each line between its own transform and BeamTarget, and applies the curves once. Curves are then
 * driven by ElapsedTime over BeamDuration, which the caller advances before calling UpdateBeam.
 * While following, Update moves the object toward the weapon mount each frame and re-pins end 1.
 * BeamTarget must be set before StartBeam.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
	public class BeamController : MonoBehaviour
	{
		#region Editor Fields
		[SerializeField] 
		private List<LineRenderer> beams = new List<LineRenderer>();
		/// <summary>
		/// desiredWidth, widthCurve, fadeCurve and fadeKeys are indexed in step with beams and need
		/// an entry for each line they are used on.
		/// </summary>
		[SerializeField]
		private List<float> desiredWidth = new List<float>();
		[SerializeField]
		private float beamDuration = 0.25f;
		[SerializeField]
		private bool useWidthCurve;
		[SerializeField]
		private List<AnimationCurve> widthCurve;
		[SerializeField] 
		private bool useFadeCurve;
		[SerializeField] 
		private List<AnimationCurve> fadeCurve;
		[SerializeField] 
		private List<string> fadeKeys;
		#endregion

		#region Fields
		private RangedWeaponControllerBase _rangedWeaponController;
		/// <summary>
		/// One instanced material helper per line, made on the first StartBeam with fading on.
		/// Helpers are kept across pool reuse and disposed in OnDestroy.
		/// </summary>
		private List<global::InstancedMaterialHelper> _materialHelpers = new();
		private float elapsedTime;
		#endregion
		#region OOP Methods
		void OnDestroy()
		{
			_materialHelpers.ForEach((x) => x.Dispose());
		}
		#endregion
		
		#region Support Methods
		private void PlayLineRenderers()
		{
			foreach (LineRenderer beam in beams)
			{
				// World space keeps the positions absolute while the object moves; end 0 is the
				// target and end 1 is the emitter.
				beam.useWorldSpace = true;
				beam.SetPosition(1, beam.transform.position);
				beam.SetPosition(0, BeamTarget);
			}
		}
		#endregion

		#region Projectile Tracking Update & Start
		private bool beamFollowable;
		private float distanceForward;
		private float distanceOffsetForward;
		private Vector3 targetPosOriginal;
		void Update()
		{
			if (beamFollowable && _rangedWeaponController)
			{
				for (int i = 0; i < beams.Count; i++)
				{
					// Same start-offset formula the weapon behavior uses, so the beam start tracks
					// the mount as the weapon moves.
					var projectileMountingPosition = _rangedWeaponController.ProjectileMountingTransform.position;
					var directionController = (BeamTarget - projectileMountingPosition);
					directionController.y = 0;
					directionController = math.normalizesafe(directionController.ToFloat3(), math.forward());
					var directionController2 = (targetPosOriginal - projectileMountingPosition);
					directionController2.y = 0;
					directionController2 = math.normalizesafe(directionController2.ToFloat3(), math.forward());
					var beamPosition = projectileMountingPosition +
															directionController * distanceForward - directionController2 * distanceOffsetForward;
					transform.position = beamPosition;
				}

				foreach (LineRenderer beam in beams)
				{
					// Only the emitter end moves; the target end stays at BeamTarget.
					beam.SetPosition(1, beam.transform.position);
				}
			}
		}

		public void StartBeam(RangedWeaponControllerBase rangedWeaponController, bool beamFollowable, float distanceForward,
			Vector3 targetPosOriginal,
			float distanceOffsetForward)
		{
			this.beamFollowable = beamFollowable;
			this.distanceForward = distanceForward;
			this.distanceOffsetForward = distanceOffsetForward;
			this.targetPosOriginal = targetPosOriginal;
			_rangedWeaponController = rangedWeaponController;
			// The Count check stops pool reuse from adding duplicate helpers.
			if (useFadeCurve && _materialHelpers.Count == 0)
			{
				for (int i = 0; i < beams.Count; i++)
				{
					_materialHelpers.Add(new (beams[i]));
				}
			}
			elapsedTime = 0;
			PlayLineRenderers();
			UpdateBeam();
		}

		public void UpdateBeam()
		{
			for (int i = 0; i < beams.Count; i++)
			{
				if (useWidthCurve)
				{
					// Normalized time is clamped to 0..1. For example, 0.125 elapsed of 0.25
					// samples the curve at 0.5 and scales the desired width by the result.
					var an = widthCurve[i].Evaluate(Mathf.Clamp01(elapsedTime / beamDuration));
					beams[i].widthMultiplier = an * desiredWidth[i];
				}
				else
				{
					beams[i].widthMultiplier = desiredWidth[i];
				}

				// The Count guard skips fading for lines that have no helper.
				if (useFadeCurve && _materialHelpers.Count > i)
				{
					var an = fadeCurve[i].Evaluate(Mathf.Clamp01(elapsedTime / beamDuration));
					_materialHelpers[i].InstancedMaterial.SetFloat(fadeKeys[i], an);
				}
			}
		}
		#endregion

		#region Getters & Setters
		/// <summary>
		/// The weapon behavior also uses this as the tween's target value and duration.
		/// </summary>
		public float BeamDuration
		{
			get { return beamDuration; }
			set { beamDuration = value; }
		}

		public float ElapsedTime
		{
			get { return elapsedTime; }
			set { elapsedTime = value; }
		}

		private Vector3 _beamTarget;
		public Vector3 BeamTarget
		{
			get => _beamTarget;
			set => _beamTarget = value;
		}
		#endregion
	}
}
