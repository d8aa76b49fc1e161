/*
 * Serializable pair of a target frame and a prefab GameObject.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct ComboAttackProjectileInfo
    {
        public int targetFrame;

        public UnityEngine.GameObject entityPrefab;
    }
}
