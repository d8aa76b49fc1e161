/*
 * Per-entity _EmissionIntensity2 shader float with a generated authoring component, separate from
 * _EmissionIntensity.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_EmissionIntensity2", MaterialPropertyFormat.Float)]
    public struct EmissionIntensity2Component : IComponentData
    {
        public float Value;
    }
}
