/*
 * Describes one proc hit: float3 positions and direction, proc and attacker Entity values, a crit
 * flag, ids and a pass-through count.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	public struct ProcPoint
	{
		public int instanceID;

		public bool isCrit;

		public float3 position;

		public float3 entityPosition;

		public float3 direction;

		public Entity enProc;

		public Entity atkEn;

		public int atkID;

		public bool cantDoMainProcEventHandler;

		public ItemGivingOnHitID itemGivingOnHitID;

		public int passThroughCount;
	}
}
