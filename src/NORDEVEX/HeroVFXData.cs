/*
 * Holds serializable emission-noise settings: an on switch, power, speed, and an HDR color whose
 * alpha can be edited in the inspector.
 */
using System;

using UnityEngine;

namespace NORDEVEX
{
	[Serializable]
	public struct HeroVFXData
	{
		public bool enableEmissionNoise;
		public float noiseEmissionPower;
		[ColorUsage(showAlpha: true, hdr: true)]
		public Color noiseEmissionColor;
		public float noiseSpeed;
	}
}
