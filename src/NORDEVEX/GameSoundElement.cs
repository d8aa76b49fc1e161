/*
 * A serializable entry pairing a sound ID with its clip and playback volume.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public class GameSoundElement
    {
        public GameSoundID soundID;
        public AudioClip clip;
        public float volume = 1f;
    }
}
