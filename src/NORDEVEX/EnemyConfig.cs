using System;

namespace NORDEVEX
{
    /// <summary>
    /// One enemy group of a wave: which enemy, how many, how they are spread over spawnDuration
    /// seconds (continuously, or in bursts every burstInterval ± burstIntervalJitter seconds) and
    /// where. The modifiers are added to the enemy's base speed, health, damage and attack chance.
    /// </summary>
    [Serializable]
    public class EnemyConfig
    {
        public EnemyID enemyID;
        public int maxNumbers;
        public bool isElite;
        public SpawnMode enemySpawnMode;
        public SpawnLocationMode locationSpawnMode;
        public float spawnDuration;
        public float burstInterval;
        public float burstIntervalJitter;
        public float speedModifier;
        public float healthModifier;
        public float damageModifier;
        public float attackChanceModifier;
    }
}
