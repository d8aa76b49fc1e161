/*
 * Serializable rules for one prop group: a name, a Vector2Int count limit, spawn and position
 * patterns, edge jitter, prefab choices, noise settings and a color flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [System.Serializable]
    public struct PropData
    {
        public string name;
        public Vector2Int limitNumber;
        public SpawnPattern spawnPattern;
        public PositionSpawnPattern positionSpawnPattern;
        public Vector2 jitterSpawnNearEdge;
        public List<PropPrefabData> propPrefabsData;
        public NoiseSettings noiseSetting;
        public bool modColor;
    }
}
