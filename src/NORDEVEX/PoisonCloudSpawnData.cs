/*
 * Serializable pair of a poison ECS Entity and a spawn position.
 */
using System;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct PoisonCloudSpawnData
    {
        public Entity  poisonEntity;
        public Vector3 position;
    }
}
