/*
 * For one rarity tier, the item stat, power-up stat and value of an adjacent bonus.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct TieredAdjacentBonus
    {
        public ItemRarity tier;
        public ItemStatID itemPowerUp;
        public PowerUpStatID powerUp;
        public float value;
    }
}
