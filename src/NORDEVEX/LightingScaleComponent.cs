using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    /// <summary>
    /// Per-entity _LightingScale shader float; Value stays one float to match the format.
    /// </summary>
    [MaterialProperty("_LightingScale", MaterialPropertyFormat.Float)]
    public struct LightingScaleComponent : IComponentData
    {
        public float Value;
    }
}
