/*
 * Unlock queries for a character slot and for an archetype.
 */
namespace NORDEVEX
{
    public interface ICharacterLockStatusProvider
    {
        public bool IsSlotUnlocked(CharacterData characterData);
        bool IsArchetypeUnlocked(CharacterArchetypeData slotArchetypeData);
    }
}
