using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Per floor, the enemy power per second the wave generator spends and the speed and health
    /// modifiers the floor's enemies get.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/LevelScores")]
    public class LevelScores : ScriptableObject
    {
        [Serializable]
        public struct Score
        {
            public float score;
            public float speedMod;
            public float healthMod;
        }

        public List<Score> scores = new List<Score>();

        /// <summary>
        /// Floors past the list use its last entry.
        /// </summary>
        public Score GetScore(int level)
        {
            if (scores.Count == 0) return default;
            return scores[Mathf.Clamp(level, 0, scores.Count - 1)];
        }
    }
}
