using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Every playable character, and the archetypes that group them.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/CharacterDataManifest")]
    public class CharacterDataManifest : ScriptableObject
    {
        public List<CharacterData> list = new List<CharacterData>();
        public List<CharacterArchetypeData> archetypes = new List<CharacterArchetypeData>();

        /// <summary>
        /// The archetype one of whose aspects is the character; null when none is.
        /// </summary>
        public CharacterArchetypeData FindArchetype(CharacterID characterID)
        {
            return archetypes.Find(x => x != null && x.aspects != null && x.aspects.Exists(c => c != null && c.characterID == characterID));
        }
    }
}
