/*
 * Maps a ShelfWallType to the prefab used for it.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct ShelfWallGameObject
    {
        public ShelfWallType type;
        public GameObject prefab;
    }
}
