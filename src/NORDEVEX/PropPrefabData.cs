/*
 * Serializable settings for one prop prefab: prop type, whether an entity is made, radius, chance,
 * position and rotation offsets, and trigger and block collider options.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct PropPrefabData
    {
        public GameObject propPrefab;
        public PropType propType;
        public bool instantiateEntity;
        public float radius;
        public int chance;
        public Vector3 offsetPosition;
        public Vector3 offsetRotation;
        public bool useTriggerEnablePhysics;
        public float radiusTrigger;
        public bool useBlockCollider;
    }

    /// <summary>
    /// Prop kinds None 0, SingleProp 1 and PilesOfProp 2, with PropPiles naming 2.
    /// </summary>
    [System.Serializable]
    public enum PropType
    {
        None,
        SingleProp,
        PilesOfProp,
        PropPiles = PilesOfProp
    }
}
