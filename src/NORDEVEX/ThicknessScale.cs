/*
 * Binds a per-entity float to the shader property _ThicknessScale, with a generated authoring
 * component.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [MaterialProperty("_ThicknessScale", MaterialPropertyFormat.Float)]
    [GenerateAuthoringComponent]
    public struct ThicknessScale : IComponentData
    {
        public float Value;
    }
}
