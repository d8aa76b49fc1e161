/*
 * A named box, given by position and size, where enemies should not spawn.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{ 
    [Serializable]
    public struct PositionAvoidSpawnEnemy
    {
        public string name;
        public Vector3 position;
        public Vector3 size;
    }
}
