/*
 * A unit icon's float3 position and a float4 of control data.
 */
using Unity.Mathematics;

namespace NORDEVEX
{
	public struct UnitIconData
	{
		public float3 position;

		public float4 controlData;
	}
}
