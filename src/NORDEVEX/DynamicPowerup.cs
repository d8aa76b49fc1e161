using System;

namespace NORDEVEX
{
    /// <summary>
    /// A power-up whose amount is value times a count CharacterManager works out from the
    /// inventory or the character (dynamicStatID): weapons held, items of a rarity or category,
    /// a stat divided by secondaryValue ...
    /// </summary>
    [Serializable]
    public class DynamicPowerup
    {
        public DynamicStatID dynamicStatID;
        public PowerUpStatID powerupStatID;
        public float value;
        public PowerUpStatID secondaryStatID;
        public float secondaryValue;
        public ItemTag weaponCategory;
        public ItemRarity rarityValue;
        public bool useRaritySelector;
        public bool invertRarity;
        public RaritySelector raritySelector;
    }
}
