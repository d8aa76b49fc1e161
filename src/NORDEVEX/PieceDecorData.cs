using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Transform and blocking of a decor entry; size is its footprint in tiles.
    /// </summary>
    [System.Serializable]
    public class PieceDecorData
    {
        public Vector3Int size = Vector3Int.one;
        public Vector3 offsetPosition = Vector3.zero;
        public Vector3 offsetRotate = Vector3.zero;
        public Vector3 randomRotate = Vector3.zero;
        public Vector3 scale = Vector3.one;
        public bool enemyAvoid;
        public bool avoidSpawnEnemy;
        public BlockShape blockShape;
    }
}
