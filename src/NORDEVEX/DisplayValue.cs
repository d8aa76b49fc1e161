/*
 * Per-entity _displayValue shader float, with a generated editor authoring component.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
	[MaterialProperty("_displayValue", MaterialPropertyFormat.Float)]
    public struct DisplayValue : IComponentData
    {
        public float Value;
    }
}
