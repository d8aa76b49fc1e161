/*
 * Runtime death record: enemy id, location, experience and elite flag.
 */
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct EnemyDeathData
    {
        public EnemyID enemyID;
        public float3 location;
        public int exp;
        public bool isElite;
    }
}
