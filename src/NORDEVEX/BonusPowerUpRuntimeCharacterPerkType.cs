using System;

namespace NORDEVEX
{
    /// <summary>
    /// A runtime bonus from a character perk. isPerk entries are left out when the bonus total is
    /// asked without perks.
    /// </summary>
    public class BonusPowerUpRuntimeCharacterPerkType : BonusPowerUpRuntimeType
    {
        public readonly bool isPerk;
        public readonly CharacterPerk.PerkType perkType;

        public BonusPowerUpRuntimeCharacterPerkType(bool isPerk, CharacterPerk.PerkType perkType)
        {
            this.isPerk = isPerk;
            this.perkType = perkType;
        }

        public override bool Equals(object obj)
        {
            return obj is BonusPowerUpRuntimeCharacterPerkType other && other.isPerk == isPerk && other.perkType == perkType;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(isPerk, perkType);
        }
    }
}
