/*
 * Clone returns a new asset whose list holds the Clone of each entry, so changing the copy's list
 * leaves the source asset untouched.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    [CreateAssetMenu(menuName = "Database/MapDataManifest/MapConfigByLevelData", fileName = "MapConfigByLevelData")]
    public class MapConfigByLevelData : ScriptableObject
    {
        public List<MapConfigByLevel> mapConfigByLevel;

        public MapConfigByLevelData Clone()
        {
            var config = CreateInstance<MapConfigByLevelData>();
            config.mapConfigByLevel = new List<MapConfigByLevel>();

            // A null or empty source still produces a copy with an empty, non-null list.
            if (mapConfigByLevel == null || mapConfigByLevel.Count == 0)
            {
                return config;
            }

            foreach (var level in mapConfigByLevel)
            {
                config.mapConfigByLevel.Add(level.Clone());
            }

            return config;
        }
    }
}
