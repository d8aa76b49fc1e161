/*
 * Serializable death entry pairing an enemy id with an Addressables prefab reference and a float
 * frame count.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NORDEVEX
{
    [Serializable]
    public struct EnemyDeathInfo
    {
        public EnemyID enemyID;
        public AssetReference prefabRef;
        public float frameCount;
    }
}
