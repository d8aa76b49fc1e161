/*
 * Binds a per-entity float to the shader property _ShowSign, with a generated authoring component.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [MaterialProperty("_ShowSign", MaterialPropertyFormat.Float)]
    [GenerateAuthoringComponent]
    public struct ShowSignComponent : IComponentData
    {
        public float Value;
    }
}
