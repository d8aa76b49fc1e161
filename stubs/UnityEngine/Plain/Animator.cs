// Stand-in for UnityEngine.Animator and its assets (Unity engine): parameters, speed and controller kept; no clip is played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        public float length { get; internal set; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal AnimationClip[] m_AnimationClips = new AnimationClip[0];
        public virtual AnimationClip[] animationClips => m_AnimationClips;
    }

    // The controller's clips with some of them replaced, by the name of the clip they replace.
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        [NonSerialized] readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name]
        {
            // An unoverridden name gives the controller's own clip of that name, or null if it has
            // none.
            get => overrides.TryGetValue(name, out var c) ? c : Array.Find(Originals, o => o != null && o.name == name);
            set => overrides[name] = value;
        }
        public override AnimationClip[] animationClips
            => Array.ConvertAll(Originals, o => o != null && overrides.TryGetValue(o.name, out var c) && c != null ? c : o);
        AnimationClip[] Originals => runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : new AnimationClip[0];
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [NonSerialized] readonly HashSet<int> triggers = new HashSet<int>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        // Unity's hash of a name; any stable int per name serves here (FNV-1a).
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        /// <summary>
        /// Triggers are only added to the set and never consumed or reset, whereas Unity clears a
        /// trigger once a transition uses it.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(StringToHash(name));
        public void SetTrigger(int id) => triggers.Add(id);
        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => floats[id] = value;
    }
}
