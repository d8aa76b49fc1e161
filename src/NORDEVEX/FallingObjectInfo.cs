/*
 * Serializable falling-object entry pairing a prop id and a sound id with its GameObject.
 */
using System;
using UnityEngine;
using Unity.Entities;

namespace NORDEVEX
{
    [Serializable]
    public struct FallingObjectInfo
    {
        public EntityPropID propID;
        public GameSoundID soundId;
        public GameObject fallingEntity;
    }
}
