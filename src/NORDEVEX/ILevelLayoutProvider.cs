/*
 * Contract holding the level layout as a float4 rect, with a containment test and clamping of
 * float3 positions.
 */
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
	public interface ILevelLayoutProvider
	{
		float4 GetLevelLayoutRect();
		void SetLevelLayoutRect(float4 rect);
		bool IsWithinLevelLayout(float3 position);
		float3 ClampPosition(float3 position);
	}
}
