/*
 * Serializable pair of a Vector3 position and an ObstacleData.
 */
using System;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    [Serializable]
    public struct PositionCollider
    {
        public Vector3 position;
        public ObstacleData obstacleData;
    }
}
