/*
 * Serializable chest record holding a collider GameObject and a distortion flag.
 */
using UnityEngine;
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct ChestData
    {
        public GameObject chestCollider;
        public bool hadDistorted;
    }
}
