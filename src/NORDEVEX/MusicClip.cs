using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A music track with its own fade-in and fade-out times.
    /// </summary>
    [Serializable]
    public class MusicClip
    {
        public AudioClip clip;
        public float fadeIn = 2f;
        public float fadeOut = 2f;
    }
}
