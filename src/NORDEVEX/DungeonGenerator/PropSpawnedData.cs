/*
 * Serializable record of one spawned prop: grid cell, world position, GameObject, PropData, a
 * second Vector3 position, Side and rotation.
 */
using System;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    [Serializable]
    public struct PropSpawnedData
    {
        public Vector2Int cellPosition;
        public Vector3 worldPosition;
        public GameObject propObj;
        public PropData propData;
        public Vector3 position;
        public Side side;
        public Quaternion rotation;
    }
}
