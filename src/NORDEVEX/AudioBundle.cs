using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Clip set sharing one volume, which defaults to 1.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/AudioBundle")]
    public class AudioBundle : ScriptableObject
    {
        public List<AudioClip> audioClips;
        public float volume = 1f;
    }
}
