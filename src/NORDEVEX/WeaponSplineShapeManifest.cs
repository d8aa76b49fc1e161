/*
 * Lists weapon spline shapes and returns the first one with a matching shape ID, or null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/WeaponSplineShape")]
	public class WeaponSplineShapeManifest : ScriptableObject
	{
		public List<SplineShapeData> splineShapeDatas;

		public SplineShapeData GetSplineShapeData(SplineShapeID shapeID)
		{
			return splineShapeDatas.Find(x => x.shapeID == shapeID);
		}
	}
}
