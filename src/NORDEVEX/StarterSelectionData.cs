/*
 * Holds a run's starting character, weapon, item and difficulty; CharacterID.None means no
 * selection.
 */
using System;
using NORDEVEX.FSM;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct StarterSelectionData
    {
        public CharacterID characterID;
        public ItemID weaponID;
        public ItemID itemID;
        public DifficultyID difficultyID;
        public bool IsNull() => characterID == CharacterID.None;
    }
}
