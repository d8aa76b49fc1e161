/*
 * Contract to set up light effects under a map root, clear them, and update them.
 */
using Unity.Mathematics;

using UnityEngine;

namespace NORDEVEX
{
	public interface ILightEffectManager
	{
		void InitializeLightEffects(Transform mapRoot);
		void ClearAllLights();
		void UpdateEffects();
	}
}
