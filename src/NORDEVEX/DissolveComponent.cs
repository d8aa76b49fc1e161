/*
 * Per-entity _Dissolve shader float; Value stays one float to match the format.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [MaterialProperty("_Dissolve", MaterialPropertyFormat.Float)]
    public struct DissolveComponent : IComponentData
    {
        public float Value;
    }
}
