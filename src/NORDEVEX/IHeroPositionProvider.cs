/*
 * Contract reading and setting the hero's target pose, using Vector3 and Quaternion alongside
 * float3 for forward, aim direction and position.
 */
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
	public interface IHeroPositionProvider
	{
		Vector3 GetTargetPosition();
		void SetTargetPosition(Vector3 position);
		void SetTargetRotation(Quaternion rotation);
		float3 GetTargetForward();
		float3 GetTargetAimDir();
		float3 TargetPosition3 { get; }
	}
}
