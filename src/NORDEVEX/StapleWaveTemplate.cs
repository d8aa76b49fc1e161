using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A scripted event: on a floor inside levelSelector (inclusive) it happens with
    /// occurenceChance and spends powerDraw of the floor's budget on scriptedEnemy.
    /// </summary>
    [Serializable]
    public class ScriptedWaveDescription
    {
        public Vector2Int levelSelector;
        public EnemyID scriptedEnemy;
        public float occurenceChance;
        public float powerDraw;
        public bool randomSpawnMode;
        public SpawnMode spawnMode;
        public bool randomSpawnLocationMode;
        public SpawnLocationMode spawnLocationMode;
    }

    /// <summary>
    /// The floors (inclusive) on which an enemy may be picked for a templated wave.
    /// </summary>
    [Serializable]
    public class EnemyFloorSelector
    {
        public EnemyID enemyID;
        public int floorMin;
        public int floorMax;
    }

    /// <summary>
    /// The floor-independent part of wave generation: staple waves per floor, elite counts,
    /// scripted events and the floor ranges of enemies.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/StapleWaveTemplate")]
    public class StapleWaveTemplate : ScriptableObject
    {
        public List<StapleWave> stapleWaves = new List<StapleWave>();
        public List<StapleEliteWave> stapleEliteWaves = new List<StapleEliteWave>();
        public List<ScriptedWaveDescription> scriptedWaveDescriptions = new List<ScriptedWaveDescription>();
        public List<EnemyFloorSelector> enemyFloorSelectors = new List<EnemyFloorSelector>();

        /// <summary>
        /// The elite count of the last entry at or below the level; 0 before the first one.
        /// </summary>
        public int GetEliteCount(int level)
        {
            var count = 0;
            var bestLevel = int.MinValue;
            foreach (var wave in stapleEliteWaves)
            {
                if (wave.level <= level && wave.level >= bestLevel)
                {
                    bestLevel = wave.level;
                    count = wave.eliteCount;
                }
            }

            return count;
        }
    }
}
