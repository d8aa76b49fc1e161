/*
 * Maps a ShelfType to the prefab used for it.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct ShelfGameObject
    {
        public ShelfType shelfType;
        public GameObject prefab;
    }
}
