/*
 * Binds float4 components to shader material properties, so the Hybrid Renderer supplies each
 * entity's color value per instance.
 */
using NORDEVEX;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX {
    [MaterialProperty("_AlbedoColor", MaterialPropertyFormat.Float4)]
    public struct AlbedoColorComponent : IComponentData
    {
        public float4 Value;
    }
}

/// <summary>
/// This type is declared outside the NORDEVEX namespace, unlike AlbedoColorComponent.
/// </summary>
[MaterialProperty("_AlbedoColorTint", MaterialPropertyFormat.Float4)]
[GenerateAuthoringComponent]
public struct AfterImageEmitterGradientComponent : IComponentData
{
    public float4 Value;
}
