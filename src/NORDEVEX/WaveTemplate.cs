/*
 * Defines a wave template as an asset: construct entries for each wave's spawn mode, meta type,
 * start time and share of the score budget, plus the inclusive level range that the template
 * applies to.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX
{
    [System.Serializable]
    public class WaveConstruct
    {
        public bool autoStartTime = true;
        public bool randomSpawnMode;
        public SpawnMode spawnMode;
        public bool randomSpawnLocationMode;
        public SpawnLocationMode spawnLocationMode;
        public bool randomEnemyMetaType;
        
        public EnemyMetaType enemyMetaType;
        public float normalizedStartTime;

        /// <summary>
        /// The fraction of the remaining score budget this wave receives.
        /// </summary>
        public float bucketValue;
    }

    [CreateAssetMenu(menuName = "Database/WaveTemplate")]
    public class WaveTemplate : ScriptableObject
    {
        public List<WaveConstruct> waveConstructs;
        public Vector2Int levelSelector;

        /// <summary>
        /// Scales the shares so they sum to 1; values 2, 1, 1 become 0.5, 0.25, 0.25. If all are
        /// zero, each gets an equal share, e.g. 0.25 each for four constructs.
        /// </summary>
        public void UpdateBucketValue()
        {
            if (waveConstructs.Count == 0)
                return;

            var result = waveConstructs.ConvertAll(x => x.bucketValue).Sum();
            //set value
            if (result == 0)
            {
                waveConstructs.ForEach(x => x.bucketValue = 1 / (float)waveConstructs.Count);
                return;
            }

            //set norm value
            waveConstructs.ForEach(x => x.bucketValue = x.bucketValue / (float)result);
        }
    }
}
