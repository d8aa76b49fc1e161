using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A character's own run hook (CharacterData.behaviors). The base does nothing; each kind
    /// overrides the moments it needs.
    /// </summary>
    public abstract class CharacterBehavior : ScriptableObject
    {
        // First floor of a run, once the stage is ready.
        public virtual void OnRunReady(IGameStateProvider gameStateProvider, IUnlockStatusProvider unlockStatusProvider,
            ICharacterStatProvider characterStatProvider, ICharacterActor characterActor)
        {
        }

        // The run is over (victory, death or back to the menu).
        public virtual void OnRunEnd(IGameStateProvider gameStateProvider)
        {
        }

        // The starting inventory is placed and the weapons are mounted.
        public virtual void OnCharacterAndWeaponsReady(ICharacterStatProvider characterStatProvider)
        {
        }
    }
}
