/*
 * Editor-created asset describing one character archetype: its ID, name, list of CharacterData
 * aspects and a female flag.
 */
using UnityEngine;
using System.Collections.Generic;

// https://learn.unity.com/tutorial/introduction-to-scriptableobjects/5e70201fedbc2a0020404c5d?uv=2019.3&projectId=5c514a00edbc2a19c121b60a#

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/CharacterArchetypeData")]
    public class CharacterArchetypeData : ScriptableObject
    {
        public CharacterArchetypeID archetypeID;
        public string archetypeName;
        public List<CharacterData> aspects;
        public bool isFemale;
    }
}
