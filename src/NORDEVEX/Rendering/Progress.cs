/*
 * Binds a per-entity float to the shader property _Progress, with a generated authoring component.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX.Rendering
{
    [MaterialProperty("_Progress", MaterialPropertyFormat.Float)]
    [GenerateAuthoringComponent]
    public struct Progress : IComponentData
    {
        public float Value;
    }
}
