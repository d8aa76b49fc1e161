using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// Percent bonuses to the power-ups a stat receives (POWERUP_BONUS perks): with 50 for Damage,
    /// a +10 damage power-up gives +15.
    /// </summary>
    public class CharacterStatMod
    {
        private readonly Dictionary<PowerUpStatID, float> _mods = new Dictionary<PowerUpStatID, float>();

        public void Add(PowerUpStatID id, float value)
        {
            _mods.TryGetValue(id, out var current);
            _mods[id] = current + value;
        }

        public float Get(PowerUpStatID id)
        {
            return _mods.TryGetValue(id, out var value) ? value : 0f;
        }
    }
}
