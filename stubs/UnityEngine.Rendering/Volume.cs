// Stand-in for UnityEngine.Rendering.Volume, VolumeProfile, VolumeComponent and volume parameters (SRP Core): values kept, no post-processing.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public bool overrideState;
        public T value;

        public VolumeParameter() { }
        public VolumeParameter(T value, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }
        public void Override(T x) { overrideState = true; value = x; }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter() { }
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        /// <summary>
        /// The value is kept unclamped here. SRP Core's ClampedFloatParameter clamps its value to
        /// min and max when the value is set.
        /// </summary>
        public float min, max;
        public ClampedFloatParameter() { }
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
    }

    public class TextureParameter : VolumeParameter<Texture>
    {
        public TextureParameter() { }
        public TextureParameter(Texture value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile sharedProfile;
        [System.NonSerialized] VolumeProfile instanced;

        // Like Unity: the first read makes this volume its own copy of the shared profile and its components.
        public VolumeProfile profile
        {
            get
            {
                if (instanced == null)
                {
                    instanced = ScriptableObject.CreateInstance<VolumeProfile>();
                    if (sharedProfile != null)
                    {
                        instanced.name = sharedProfile.name + " (Instance)";
                        foreach (var c in sharedProfile.components) instanced.components.Add(c != null ? Instantiate(c) : null);
                    }
                }
                return instanced;
            }
            set => instanced = value;
        }
    }
}
