/*
 * Holds map layout settings: map data, room size, tile size, an offset, height and depth counts,
 * and a Vector2 for clamping hero-position jitter.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct MapConfig
    {
        public MapData mapData;

        public Vector2Int roomSize;

        public int tileSize;

        public Vector3 offsetPosition;

        public int numbersHeight;
        
        public int numbersDeep;

        public Vector2 jitterClampHeroPos;
    }
}
