/*
 * Serializable pairing of a prop id with its prefab GameObject.
 */
using System;
using Unity.Entities;

namespace NORDEVEX
{
    [Serializable]
    public struct EntityPropInfo
    {
        public EntityPropID propID;
        public UnityEngine.GameObject prefab;
    }
}
