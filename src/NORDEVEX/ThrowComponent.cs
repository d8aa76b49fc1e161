/*
 * Binds a per-entity float to the shader property _ThrowValue.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [MaterialProperty("_ThrowValue", MaterialPropertyFormat.Float)]
    public struct ThrowComponent : IComponentData
    {
        public float Value;
    }
}
