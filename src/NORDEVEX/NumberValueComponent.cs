/*
 * Per-entity _NumberValue shader float with a generated authoring component.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_NumberValue", MaterialPropertyFormat.Float)]
    public struct NumberValueComponent : IComponentData
    {
        public float Value;
    }
}
