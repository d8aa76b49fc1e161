/*
 * Serializable settings for an extra environment map area: a side, a random-size flag with min and
 * max room sizes, scaling flags, tile, height and depth counts, extra map pieces and a position
 * offset.
 */
using UnityEngine;

namespace NORDEVEX
{
    [System.Serializable]
    public struct EnvironmentMapData
    {
        public PlacePosition side;
        public bool randomSize;
        public Vector2Int minRoomSize;
        public Vector2Int maxRoomSize;
        public bool scaleSize;
        public bool scaleFollowMainMapSizeX;
        public bool scaleFollowMainMapSizeZ;
        public int tileSize;
        public int numbersHeight;
        public int numbersDeep;
        public MapPiecesData extraMapData;
        public Vector3 offsetPosition;
    }
}
