/*
 * Per-entity _Flash shader float with a generated authoring component.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_Flash", MaterialPropertyFormat.Float)]
    public struct Flash : IComponentData
    {
        public float Value;
    }
}
