using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One floor: its map, chests, time limit (0 = none), experience multiplier and enemy waves.
    /// </summary>
    public class LevelData : ScriptableObject
    {
        public int level;
        public float levelDuration;
        public float expMultiplier = 1f;
        public ChestConfig chestData;
        public MapConfig mapData;
        public List<WaveConfig> waveConfigs = new List<WaveConfig>();

        /// <summary>
        /// Each enemy id of the floor's waves once, in order of first appearance.
        /// </summary>
        public List<EnemyID> GetAllEnemyIDsCurrentLevel()
        {
            var result = new List<EnemyID>();
            foreach (var wave in waveConfigs)
            {
                if (wave.enemyConfigs == null) continue;
                foreach (var enemyConfig in wave.enemyConfigs)
                {
                    if (!result.Contains(enemyConfig.enemyID)) result.Add(enemyConfig.enemyID);
                }
            }

            return result;
        }

        public int TotalEnemy()
        {
            var total = 0;
            foreach (var wave in waveConfigs)
            {
                if (wave.enemyConfigs == null) continue;
                foreach (var enemyConfig in wave.enemyConfigs) total += enemyConfig.maxNumbers;
            }

            return total;
        }
    }
}
