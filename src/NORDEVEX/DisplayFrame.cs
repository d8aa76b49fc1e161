/*
 * Per-entity _displayFrame shader float, with a generated editor authoring component.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_displayFrame", MaterialPropertyFormat.Float)]
    public struct DisplayFrame : IComponentData
    {
        public float Value;
    }
}
