/*
 * Defines serializable item settings: roll chance tweaks with an optional per-purchase reduction,
 * an optional amount cap, and an armory display record with item id, GUI id and transform values.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct ItemRollSetting
    {
        public bool hasRollModifier;
        public float rollChanceModifier;
        public bool hasDynamicRollModifier;
        public float chanceReductionPerPurchase;
    }

    [Serializable]
    public struct LimitedAmountSetting
    {
        public bool hasLimitedAmount;
        public int maxAmount;
    }
    
      [Serializable]
    public struct ItemShowArmoryData
    {
        public ItemID itemID;
        public string guiID;
        public Vector3 position;
        /// <summary>
        /// Rotation is stored as a Quaternion, not as Euler angles.
        /// </summary>
        public Quaternion rotation;
        public Vector3 scale;
    }
}
