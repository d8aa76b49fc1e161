/*
 * Per-entity _DissolveStartFrame shader float; its field is lower-case value.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
	[MaterialProperty("_DissolveStartFrame", MaterialPropertyFormat.Float)]
	public struct EnemyDeathDissolveTrack : IComponentData
	{
		public float value;
	}
}
