/*
 * Runtime kill record with an instance id, elite flag, position and a killTrack flag.
 */
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct EnemyKilledData
    {
        public int instancedID;
        public bool isElite;
        public float3 position;
        public bool killTrack;
    }
}
