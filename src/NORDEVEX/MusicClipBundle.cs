using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Music tracks that share one volume; one of them is picked per run.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/MusicClipBundle")]
    public class MusicClipBundle : ScriptableObject
    {
        public List<MusicClip> musicClips;
        public float volume = 1f;

        /// <summary>
        /// A random clip of the bundle; null when it is empty.
        /// </summary>
        public MusicClip Pick(URandom random)
        {
            if (musicClips == null || musicClips.Count == 0)
            {
                return null;
            }

            return musicClips[random.Next(0, musicClips.Count)];
        }
    }
}
