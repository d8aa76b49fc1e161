/*
 * ScriptableObject asset, created from the Database/SoundCollection menu, that holds sound entries
 * and sound-variant groups. SortBySoundID orders the sounds by ascending soundID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(fileName = "SoundCollection", menuName = "Database/SoundCollection")]
    public class SoundCollection : ScriptableObject
    {
        public List<GameSoundElement> sounds;
        
        public List<GameSoundVariantElements> soundVariants;

        private void SortBySoundID()
        {
            sounds.Sort((s1, s2) => s1.soundID.CompareTo(s2.soundID));
        }
    }
}
