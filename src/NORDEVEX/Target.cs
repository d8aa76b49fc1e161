/*
 * A target pairs a position with an entity, and Null means zero position with Entity.Null.
 * CachedTargetComparer orders CachedTarget by ascending priority.
 */
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	public struct Target
	{
		public float3 position;
		public Entity entity;

		public Target(float3 position, Entity entity)
		{
			this.position = position;
			this.entity = entity;
		}

		public static Target Null => new Target(float3.zero, Entity.Null);
	}

	public struct CachedTargetComparer : IComparer<CachedTarget>
	{
		public int Compare(CachedTarget a, CachedTarget b)
		{
			if (a.priority > b.priority)
			{
				return 1;
			}
			else if (a.priority < b.priority)
			{
				return -1;
			}

			return 0;
		}
	}
}
