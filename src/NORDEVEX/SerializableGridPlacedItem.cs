/*
 * Saves one grid-placed item: its id, tier, origin cell and facing Dir.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct SerializableGridPlacedItem
    {
        public ItemID itemID;
        public ItemRarity tier;
        public Vector2Int origin;
        public Dir direction;
    }
}
