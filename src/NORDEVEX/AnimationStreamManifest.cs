using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Single-axis animation streams keyed by their animationType: general ones, the traps' and
    /// the spinning entities' rotation streams.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/AnimationStreamManifest")]
    public class AnimationStreamManifest : ScriptableObject
    {
        public List<AnimationStreamDataDescription> streamDescriptions = new List<AnimationStreamDataDescription>();
        public List<AnimationStreamDataDescription> v3trapStreamDescriptions = new List<AnimationStreamDataDescription>();
        public List<AnimationStreamDataDescription> v3RotationStreamDescriptions = new List<AnimationStreamDataDescription>();
    }
}
