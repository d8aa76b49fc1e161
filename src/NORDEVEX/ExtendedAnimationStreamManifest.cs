using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Three-axis animation streams keyed by their animationType: movement paths and rotations
    /// (ScriptedShotSystem loads it as Manifests/BombScatterMovementStreamManifest).
    /// </summary>
    [CreateAssetMenu(menuName = "Database/ExtendedAnimationStreamManifest")]
    public class ExtendedAnimationStreamManifest : ScriptableObject
    {
        public List<AnimationStream3DataDescription> v3streamDescriptions = new List<AnimationStream3DataDescription>();
        public List<AnimationStream3DataDescription> v3RotationStreamDescriptions = new List<AnimationStream3DataDescription>();
        public List<AnimationStream3DataDescription> v3Rotation3DStreamDescriptions = new List<AnimationStream3DataDescription>();
    }
}
