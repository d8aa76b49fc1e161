/*
 * Serializable spline settings, plus a runtime holder that pairs one settings object with its
 * curve and look-at objects.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
	[Serializable]
	public class SplineData
	{
		public SplineAnchorMode anchorMode;
		public int anchorNodeIndex;
		public int anchorPointIndex;
		public float anchorValue = 0.5f;
		public float speed;
		public Vector3 offsetEulerAngle;
		public Vector2 rotationRandomRange;
		public float handleAdjustmentDistance;
		public GameObject splineCurve;
		public GameObject splineLookAt;
	}

	/// <summary>
	/// Lacks Serializable, so Unity does not save it in assets or scenes.
	/// </summary>
	public class RuntimeSplineData
	{
		public SplineData splineData;
		public GameObject splineCurve;
		public GameObject splineLookAt;
	}
}
