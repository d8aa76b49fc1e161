using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The difficulties, in levels; each level lists its difficulties in order.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/DifficultyManifest")]
    public class DifficultyManifest : ScriptableObject
    {
        [Serializable]
        public class DifficultyLevel
        {
            public List<DifficultyModifierData> difficulties = new List<DifficultyModifierData>();
        }

        public List<DifficultyLevel> levels = new List<DifficultyLevel>();
    }
}
