/*
 * Serializable pair of a character and its maximum difficulty.
 */
using UnityEngine;

namespace NORDEVEX
{
    [System.Serializable]
    public struct DifficultyCharacterData
    {
        public CharacterID characterID;
        public DifficultyID maxDifficulty;
    }
}
