/*
 * Groups a list of spline settings under one spline shape ID.
 */
using System;
using System.Collections.Generic;

namespace NORDEVEX
{
	[Serializable]
	public class SplineShapeData
	{
		public SplineShapeID shapeID;
		public List<SplineData> splines;
	}
}
