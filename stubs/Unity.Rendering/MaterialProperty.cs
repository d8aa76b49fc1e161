// Stand-in for Unity.Rendering.MaterialPropertyAttribute (Hybrid Renderer 0.51): marks a component as a per-entity shader property; nothing draws here.
using System;

namespace Unity.Rendering
{
    public enum MaterialPropertyFormat { Float, Float2, Float3, Float4, Float2x4, Float3x4, Float4x4 }

    [AttributeUsage(AttributeTargets.Struct)]
    public class MaterialPropertyAttribute : Attribute
    {
        public MaterialPropertyAttribute(string materialPropertyName, MaterialPropertyFormat format, short overrideSizeGPU = -1)
        {
            Name = materialPropertyName; Format = format; OverrideSizeGPU = overrideSizeGPU;
        }
        public MaterialPropertyAttribute(string materialPropertyName, short overrideSizeGPU = -1) : this(materialPropertyName, MaterialPropertyFormat.Float4, overrideSizeGPU) { }
        public string Name { get; }
        public MaterialPropertyFormat Format { get; }
        public short OverrideSizeGPU { get; }
    }
}
