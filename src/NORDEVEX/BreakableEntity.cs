/*
 * Defines breakable prop data: serializable break-piece prefab lists per prop, a runtime breakable
 * record with a world position and grid coordinate, the breakable kinds, per-prop settings and
 * post-break actions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct BreakPropData
    {
        public EntityPropID propID;
        public int numberBreakID;
        /// <summary>
        /// List is a reference type, so copies of BreakPropData share the same list.
        /// </summary>
        public List<GameObject> breakPiecePrefab;
    }

    public struct BreakableEntity
    {
        public BreakableEntityType type;
        public Vector3 position;
        public Vector2Int coordinate;
    }

    /// <summary>
    /// Values form two runs, 0..9 and 100..113; Health is 0, so a default BreakableEntity reads as
    /// Health.
    /// </summary>
    public enum BreakableEntityType
    {
        Health = 0,
        GoldSingle = 1,
        Gold25 = 2,
        Gold100 = 3,
        Gold10 = 4,
        HealthMega = 5,
        PilesOfGold = 6,
        Invulnerable = 7,
        Bomb = 8,
        ExpandInventory = 9,
        Dynamic = 100,
        PropInRoom = 101,
        MetaCurrency1 = 102,
        IncreaseMeleePower = 103,
        Bomb_Scattered = 104,
        Random = 105,
        Barrel_Random = 106,
        Barrel_Bomb = 107,
        Coin_Bullion = 108,
        Coin_Stone = 109,
        Coin_Bronze = 110,
        Coin_Gold = 111,
        WaterBall = 112,
        ItemBarrelWood = 113,
    }

    [Serializable]
    public struct BreakablePropID
    {
        public EntityPropID propID;
        public BreakableEntityType entityType;
        public float attractDistance;
        public bool permanentRotation;
        public Quaternion rotation;
    }

    [Serializable]
    public struct BreakablePropPostProcess
    {
        public EntityPropID propID;
        public PostProcessAction action;
        public EnemyID enemyID;
        /// <summary>
        /// Nested enum whose default, 0, is SpawnExperience.
        /// </summary>
        public enum PostProcessAction
        {
            SpawnExperience = 0,
            RotateRandom = 1,
            SpawnChest = 2,
        }
    }
}
