/*
 * Serializable shelf layout: type, GUI id, position, direction, scale, rotation, a flag against
 * creating its object, and items shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct ShelfData
    {
        public ShelfType shelfType;
        public string guiID;
        public Vector3 position;
        public Dir dir;
        public Vector3 scale;
        public Quaternion rotation;
        public bool isNotCreateObject;
        public List<ItemShowArmoryData> itemsShow;
    }
}
