/*
 * Serializable death animation tracks for an enemy id and its variant ids; copies share both
 * lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct EnemyDeathAnimationTrackInfo
    {
        public EnemyID enemyID;
        public List<EnemyID> variantEnemyIDs;
        public List<AnimationTrackInfo> tracks;
    }
}
