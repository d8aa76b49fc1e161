/*
 * Serializable pairing of a DifficultyID with its button.
 */
using System;

namespace NORDEVEX.UI
{
    [Serializable]
    public struct DifficultyButton
    {
        public DifficultyID          difficultyID;
        public DifficultyUberButton  button;
    }
}
