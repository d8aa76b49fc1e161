/*
 * Per-entity _EmissionIntensity shader float; this one has no generated authoring component.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [MaterialProperty("_EmissionIntensity", MaterialPropertyFormat.Float)]
    public struct EmissionIntensityComponent : IComponentData
    {
        public float Value;
    }
}
