/*
 * Links a status effect to its normal, low quality and additional indicator prefabs.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
	[Serializable]
	public struct StatusIndicatorEntityInfo
	{
		public StatusEffectID statusID;

		public GameObject indicatorPrefab;

		public GameObject indicatorPrefabLowQuality;

		public GameObject indicatorPrefabAdditional;
	}
}
