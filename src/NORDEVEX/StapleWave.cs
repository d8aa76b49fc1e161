using System;

namespace NORDEVEX
{
    /// <summary>
    /// A wave every floor gets besides its template's: a fixed enemy, or one of a meta type and
    /// tier, taking bucketValue of the floor's budget (Subtract takes it out of what the other
    /// waves share).
    /// </summary>
    [Serializable]
    public class StapleWave
    {
        public bool useMetaType;
        public EnemyID enemyID;
        public EnemyMetaType enemyMetaType;
        public int enemyTier;
        public SpawnMode spawnMode;
        public SpawnLocationMode spawnLocationMode;
        public float bucketValue;
        public BucketMode bucketMode;
    }
}
