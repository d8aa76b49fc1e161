/*
 * Contract spawning impacts from a native list or a single point, muzzles by ID and pose, and
 * items from a multi-hash map of kill data.
 */
using Unity.Collections;
using Unity.Mathematics;

namespace NORDEVEX
{
	public interface IImpactSpawner
	{
		void SpawnImpacts(NativeList<ImpactPoint> impactPoints);
		void SpawnImpacts(ImpactPoint impactPoints);
		void SpawnMuzzle(MuzzleID muzzleID, float3 position, quaternion rotation);
        void SpawnItemByKillWithStatusData(NativeParallelMultiHashMap<int, EnemyKilledData> killWithStatusData);
	}
}
