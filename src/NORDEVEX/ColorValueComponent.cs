/*
 * Exposes Value per entity as the _ColorValue shader property; its 16 bytes match the Float4
 * format.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
	[MaterialProperty("_ColorValue", MaterialPropertyFormat.Float4)]
    public struct ColorValueComponent : IComponentData
    {
        public float4 Value;
    }
}
