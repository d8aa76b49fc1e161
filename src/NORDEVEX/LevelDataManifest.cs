using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The floors of a run: their fixed LevelData (used as is unless useGameMaster lets the game
    /// master generate the waves), the cap of chests alive in the main room, and per floor the
    /// stat modifiers and scale factor the wave generator prices enemies with.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/LevelDataManifest")]
    public class LevelDataManifest : ScriptableObject
    {
        [Serializable]
        public struct LevelScaling
        {
            public float speedMod;
            public float healthMod;
            public float damageMod;
            public float scaleFactor;
        }

        public bool useGameMaster;
        public int maxNumberChestInScene = 3;
        public List<LevelData> levelDatas = new List<LevelData>();

        /// <summary>
        /// Indexed by floor; floors past the list use its last entry.
        /// </summary>
        public List<LevelScaling> levelScalings = new List<LevelScaling>();

        /// <summary>
        /// The entry whose level matches; otherwise the one at that index, clamped to the list.
        /// </summary>
        public LevelData GetLevelData(int level)
        {
            if (levelDatas.Count == 0) return null;
            var data = levelDatas.Find(x => x != null && x.level == level);
            return data ? data : levelDatas[Mathf.Clamp(level, 0, levelDatas.Count - 1)];
        }

        /// <summary>
        /// The floor's (speed, health, damage) modifiers, each a fraction added to 1.
        /// </summary>
        public float3 GetStatMod(int level)
        {
            if (levelScalings.Count == 0) return float3.zero;
            var scaling = levelScalings[Mathf.Clamp(level, 0, levelScalings.Count - 1)];
            return new float3(scaling.speedMod, scaling.healthMod, scaling.damageMod);
        }

        /// <summary>
        /// Multiplies an enemy's score on that floor; 1 without an entry.
        /// </summary>
        public float GetScaleFactor(int level)
        {
            if (levelScalings.Count == 0) return 1f;
            var factor = levelScalings[Mathf.Clamp(level, 0, levelScalings.Count - 1)].scaleFactor;
            return factor > 0f ? factor : 1f;
        }
    }
}
