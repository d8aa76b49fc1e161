/*
 * Serializable placement of one shelf wall: GUI id, type, position, rotation and scale.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct ShelfWallData
    {
        public string guiID;
        public ShelfWallType type;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }
}
