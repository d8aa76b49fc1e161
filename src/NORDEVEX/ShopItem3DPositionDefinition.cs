/*
 * Serializable 3D shop layout: two position lists, X and Z limits as Vector2 pairs, a Z center
 * offset and a maximum distance from the middle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct ShopItem3DPositionDefinition
    {
        public List<Vector3> listPositionContainItemShop3D;
        public List<Vector3> listPositionItemShop3D;
        public Vector2 minMaxAxisX;
        public Vector2 minMaxAxisZ;
        public float offsetCenterAxisZ;
        public float maxDistanceFromMiddle;
    }
}
