using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Several clips for one sound ID; one of them is picked at random each time it plays.
    /// </summary>
    [Serializable]
    public class GameSoundVariantElements
    {
        public GameSoundID soundID;
        public List<AudioClip> clips;
        public float volume = 1f;
    }
}
