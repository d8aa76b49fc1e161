using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One prefab of a piece set (MapGenerator V1): its roll weight, footprint, offsets, the sides
    /// it may stand on and how it blocks enemies.
    /// </summary>
    [Serializable]
    public struct PiecePrefabData
    {
        public GameObject prefab;
        /// <summary>
        /// When set, one of prefabs is picked at random instead of prefab.
        /// </summary>
        public bool haveMorePrefabs;
        public List<GameObject> prefabs;
        public GameObject entityPrefab;
        public int chance;
        /// <summary>
        /// How many copies the random fill places; 0 or less counts as 1.
        /// </summary>
        public int target;
        public Vector3Int size;
        public Vector3 offsetPosition;
        public Vector3 offsetRotate;
        public bool instanEntityAndObj;
        public bool avoidInstanCorrupt;
        public bool enemyAvoid;
        public bool avoidSpawnEnemy;
        public BlockShape blockShape;
        public List<PlacePosition> placePositions;
        public PlaceOption placeOption;
        public List<DecorPlaceOptionType> decorPlaceOptionType;
    }
}
