/*
 * One 3D shop slot: its Transform, a position and the item GameObject there.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct PositionShop3DData
    {
        public Transform transform;
        public Vector3 position;
        public GameObject item;
    }
}
