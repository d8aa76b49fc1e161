using System;

namespace NORDEVEX
{
    /// <summary>
    /// A bonus to one of a weapon's own stats (its damage, attack speed, range ...).
    /// </summary>
    [Serializable]
    public class ItemPowerUp
    {
        public ItemStatID itemStatID;
        public float value;

        public override string ToString()
        {
            return $"{itemStatID} {value}";
        }
    }
}
